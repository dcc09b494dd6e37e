# Stand-in for the webmail server (M2K): sign-in, address book list and CSV export, calendar page.
# Usage: python3 m2kserver.py --port <port, 0 picks one> --data <data.json>
import argparse, codecs, html, json, secrets, sys
from http.cookies import SimpleCookie
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs

# The 67 contact fields in export order (ContactItem.M2KContactProperties).
FIELDS = ["path", "id", "NickName", "lang", "Email1Address", "FirstName", "LastName", "Gender", "Birthday",
	"urn:schemas:httpmail:textdescription", "photo", "occupation", "country",
	"custom1", "custom2", "custom3", "custom4", "custom5", "custom6", "custom7", "custom8", "home_orgname",
	"HomeAddressCountry", "HomeAddressPostalCode", "HomeAddressCity", "HomeAddressStreet", "PersonalHomePage",
	"HomeTelephoneNumber", "Home2TelephoneNumber", "HomeFaxNumber", "MobileTelephoneNumber", "home_mobile2",
	"Email2Address", "home_mail2", "home_icq", "home_aim", "home_msn", "home_skype", "home_yahoo", "home_oicq",
	"home_other1", "home_other2", "home_dept", "home_title", "CompanyName",
	"BusinessAddressCountry", "BusinessAddressPostalCode", "BusinessAddressCity", "BusinessAddressStreet",
	"BusinessHomePage", "BusinessTelephoneNumber", "Business2TelephoneNumber", "BusinessFaxNumber",
	"comp_mobile1", "comp_mobile2", "Email3Address", "comp_mail2", "comp_icq", "comp_aim", "comp_msn",
	"comp_skype", "comp_yahoo", "comp_oicq", "comp_other1", "comp_other2", "Department", "JobTitle"]

# Charset codes as the add-in reads them from field 3 (Charset.cs), keyed by Python codec name.
CHARSETS = {"utf-8": 1, "big5": 2, "gb2312": 3, "iso2022_jp": 4, "euc_kr": 5, "iso8859-1": 6, "iso8859-2": 7,
	"iso8859-3": 8, "iso8859-4": 9, "euc_jp": 10, "utf-7": 11, "utf-16-be": 12, "utf-16-le": 13, "gb18030": 14}

ERR_API, ERR_LOGIN, ERR_SESSION = 65537, 65538, 65539

USERS = {}
SESSIONS = {}  # session id -> user name


def load(path):
	with open(path, encoding="utf-8") as f:
		data = json.load(f)
	for u in data["users"]:
		for b in u.get("books", []):
			cs = codecs.lookup(b.get("charset", "utf-8")).name
			if cs not in CHARSETS:
				sys.exit("book %s: charset %s has no code" % (b["id"], b["charset"]))
			b["charset"] = cs
		USERS[u["user"]] = u


def csv_field(text, cs):
	if cs != "utf-8":
		# The add-in reads every reply as UTF-8 and decodes numeric entities in non-UTF-8 rows:
		# keep a literal "&#" literal, and send every non-ASCII character as an entity.
		text = text.replace("&#", "&#38;#").encode("ascii", "xmlcharrefreplace").decode("ascii")
	return b'"' + text.encode(cs).replace(b'"', b'""') + b'"'


def export(book):
	cs = book["charset"]
	rows = [b",".join(csv_field(n, "utf-8") for n in FIELDS)]
	for i, c in enumerate(book.get("contacts", [])):
		c = dict(c, lang=str(CHARSETS[cs]))
		c.setdefault("id", "%s-%d" % (book["id"], i + 1))
		c.setdefault("path", "/")
		rows.append(b",".join(csv_field(str(c.get(n, "")), cs) for n in FIELDS))
	return b"\r\n".join(rows) + b"\r\n"


def status(code, msg=""):
	return {"status": {"code": code, "message": msg}}


class Handler(BaseHTTPRequestHandler):
	def reply(self, body, ctype, code=200):
		if isinstance(body, str):
			body = body.encode("utf-8")
		self.send_response(code)
		self.send_header("Content-Type", ctype)
		self.send_header("Content-Length", str(len(body)))
		self.end_headers()
		self.wfile.write(body)

	def form(self):
		n = int(self.headers.get("Content-Length") or 0)
		q = parse_qs(self.rfile.read(n).decode("utf-8"), keep_blank_values=True)
		return {k: v[0] for k, v in q.items()}

	def do_POST(self):
		if self.path == "/cgi-bin/cgi_api":
			r = self.api(self.form())
			self.reply(json.dumps(r, ensure_ascii=False), "application/json; charset=utf-8")
		elif self.path in ("/cgi-bin/adb2export/M2KV40/quarono.csv", "/cgi-bin/adb2export_mds/M2KV40/quarono.csv"):
			self.adb_export(self.form(), 2 if "_mds/" in self.path else 1)
		else:
			self.reply("Not found.", "text/plain", 404)

	def api(self, f):
		name = f.get("API_NAME")
		if name == "Core.Login":
			u = USERS.get(f.get("user_id", "").split("@")[0])
			if u is None or u.get("password") != f.get("password"):
				return status(ERR_LOGIN, "Wrong user or password.")
			sid = secrets.token_hex(16)
			SESSIONS[sid] = u["user"]
			return dict(status(0), data=sid)
		if name == "Contact.AddressBookListGet":
			user = SESSIONS.get(f.get("API_SESSION"))
			if user is None:
				return status(ERR_SESSION, "Invalid session.")
			books = [{"id": b["id"], "type": b.get("type", 1), "name": b["name"]} for b in USERS[user].get("books", [])]
			return dict(status(0), data=books)
		return status(ERR_API, "Unknown API_NAME.")

	def adb_export(self, f, path_type):
		key = SimpleCookie(f.get("HTTP_COOKIE", "")).get("key")
		user = SESSIONS.get(key.value if key else None)
		if user is None:
			return self.reply("Permission denied.", "text/plain")
		book = next((b for b in USERS[user].get("books", []) if b["id"] == f.get("workingabid")), None)
		if book is None:
			return self.reply("No address book id.", "text/plain")
		if (book.get("type", 1) == 2) != (path_type == 2):
			return self.reply("adb2export: Type %s book on the wrong path." % book.get("type", 1), "text/plain")
		self.reply(export(book), "text/csv; charset=" + book["charset"])

	def do_GET(self):
		if self.path.split("?")[0] != "/cgi-bin/cal/cal_main":
			return self.reply("Not found.", "text/plain", 404)
		key = SimpleCookie(self.headers.get("Cookie", "")).get("key")
		user = SESSIONS.get(key.value if key else None)
		if user is None:
			page = ("<html><head><title>Sign in</title></head><body><h1>Sign in</h1>"
				'<form method="post" action="/cgi-bin/login">User <input name="user_id"> '
				'Password <input name="password" type="password"> <input type="submit" value="Sign in">'
				"</form></body></html>")
		else:
			entries = sorted(USERS[user].get("calendar", []), key=lambda e: (e.get("date", ""), e.get("time", "")))
			rows = "".join("<tr><td>%s</td><td>%s</td><td>%s</td></tr>" % tuple(
				html.escape(e.get(k, "")) for k in ("date", "time", "title")) for e in entries)
			page = ("<html><head><meta charset=\"utf-8\"><title>Calendar</title></head><body>"
				"<h1>Calendar of %s</h1><table><tr><th>Date</th><th>Time</th><th>Title</th></tr>%s</table>"
				"</body></html>") % (html.escape(user), rows)
		self.reply(page, "text/html; charset=utf-8")


def main():
	ap = argparse.ArgumentParser()
	ap.add_argument("--port", type=int, required=True)
	ap.add_argument("--data", required=True)
	a = ap.parse_args()
	load(a.data)
	srv = ThreadingHTTPServer(("127.0.0.1", a.port), Handler)
	print("listening 127.0.0.1:%d" % srv.server_address[1], flush=True)
	srv.serve_forever()


if __name__ == "__main__":
	main()
