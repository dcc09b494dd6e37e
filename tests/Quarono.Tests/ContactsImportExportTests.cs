/*
 * Checks that contacts survive a trip through the add-in's CSV import and back out through its
 * export. A book is built in memory from the add-in's own column list and imported into a
 * "Personal" subfolder of the Contacts root. It is then exported, composed into CSV text and
 * parsed again, and the values are compared. A second test checks how the truncate argument
 * affects what is already in the folder.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace Quarono.Tests
{
	public class ContactsImportExportTests
	{
		/// <summary>
		/// The column list is read by reflection from ContactItem's static property, so the rows
		/// built here follow the add-in's own column order.
		/// </summary>
		static readonly List<string> Columns = (List<string>)typeof(CSV).Assembly.GetType("Quarono.ContactItem").GetProperty("M2KContactProperties").GetValue(null);

		/// <summary>
		/// The first contact has a quote, a comma and a CRLF in its values. The second is Chinese
		/// text that must survive a Big5 row.
		/// </summary>
		static readonly Dictionary<string, string>[] Contacts =
		{
			new Dictionary<string, string> { { "NickName", "Dan \"the Man\"" }, { "FirstName", "Dan" }, { "LastName", "Doe" }, { "Gender", "1" },
				{ "Email1Address", "dan@example.net" }, { "CompanyName", "Doe, Smith & Co." }, { "urn:schemas:httpmail:textdescription", "Met at school.\r\nPlays chess." } },
			new Dictionary<string, string> { { "NickName", "王小明" }, { "FirstName", "小明" }, { "LastName", "王" }, { "Gender", "0" }, { "JobTitle", "經理" } },
		};

		/// <summary>A row of the 67 columns in the charset the row's "lang" code names, every value quoted.</summary>
		static byte[] Row(Encoding enc, string lang, IDictionary<string, string> c)
		{
			// Inner quotes are doubled and each value is wrapped in quotes, so Dan "the Man"
			// becomes "Dan ""the Man""". Commas and line breaks then stay inside their field.
			return enc.GetBytes(string.Join(",", Columns.Select(n => n == "lang" ? lang : c.ContainsKey(n) ? c[n] : "")
				.Select(v => "\"" + v.Replace("\"", "\"\"") + "\"")) + "\r\n");
		}

		static byte[] Book()
		{
			// Mapping each column to its own name lets Row write the header line.
			var header = Columns.ToDictionary(n => n, n => n);
			// Each row is encoded on its own, so one book mixes UTF-8 rows with a Big5 row. The
			// last line has only four fields and should be the one rejected row.
			return Row(Encoding.UTF8, "lang", header).Concat(Row(Encoding.UTF8, "1", Contacts[0]))
				.Concat(Row(Encoding.GetEncoding("big5"), "2", Contacts[1]))
				.Concat(Encoding.UTF8.GetBytes("\"/\",\"x\",\"Broken\",\"1\"\r\n")).ToArray();
		}

		/// <summary>
		/// Starts the add-in with the Contacts folder as its root folder.
		/// </summary>
		static TestHost Start()
		{
			var host = new TestHost();
			Assert.True(ThisAddIn.GetRootFolder());
			return host;
		}

		static int Import(int truncate, out List<string[]> failed)
		{
			byte[] csv = Book();
			int ok, fail;
			Assert.True(ContactsImportExport.ImportData2(new BackgroundWorker { WorkerReportsProgress = true }, "Personal", truncate,
				csv, csv.Length, 1, 0, out ok, out fail, out failed));
			return ok;
		}

		[Fact]
		public void ImportsABookIntoItsFolderAndExportsTheSameValues()
		{
			using (Start())
			{
				List<string[]> failed, rows;
				// Two of the three data rows import, and the short row is reported in failed.
				Assert.Equal(2, Import(0, out failed));
				Assert.Equal("Broken", failed.Single()[0]);

				Folder book = ThisAddIn.g_stRootFolder.Folders["Personal"];
				Assert.True(ContactsImportExport.ExportData(null, new[] { 30, 10 }, ThisAddIn.g_stRootFolder, book, "Outlook", out rows));
				string csv;
				CSV.CSV_Compose(null, new[] { 30, 10 }, rows, out csv);
				// The trailing zero is in the buffer but left out of the length passed to
				// CSV_Parse.
				byte[] bytes = Encoding.UTF8.GetBytes(csv + "\0");
				List<byte[][]> parsed;
				CSV.CSV_Parse(bytes, bytes.Length - 1, out parsed);

				Assert.Equal(3, parsed.Count);
				// Parsed fields keep their zero terminator, and a row's fields end at the first
				// null. That is why TakeWhile and TrimEnd are needed.
				Assert.Equal(Columns, parsed[0].TakeWhile(f => f != null).Select(f => Encoding.UTF8.GetString(f).TrimEnd('\0')));
				for (int i = 0; i < 2; i++)
				{
					string[] row;
					Assert.True(Charset.BytesArrayToStrings(parsed[i + 1], out row));
					Assert.Equal("/Personal", row[0]);
					foreach (var kv in Contacts[i]) Assert.Equal(kv.Value, row[Columns.IndexOf(kv.Key)]);
				}
			}
		}

		[Fact]
		public void TruncateEmptiesTheFolderFirst()
		{
			using (Start())
			{
				List<string[]> failed;
				Import(0, out failed);
				// Importing the same book twice keeps both copies, four items in all.
				Import(0, out failed);
				Assert.Equal(4, ThisAddIn.g_stRootFolder.Folders["Personal"].Items.Count);
				Import(1, out failed);
				Assert.Equal(2, ThisAddIn.g_stRootFolder.Folders["Personal"].Items.Count);
			}
		}
	}
}
