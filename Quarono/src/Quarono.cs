/*
 * Defines plain data holders and a contact record built on the Outlook interop contact model.
 * ContactItem takes each field as a string, trims it, and turns a gender code into an OlGender
 * value. It then exposes its values as one object array in a fixed order. Three static name tables
 * go with it: Constants headings, Constants reference names that match PropertyValues position by
 * position, and a longer list of column keys that mixes Constants names with literal keys. Callers
 * pair each value with the name at the same index, so the field order in these arrays must stay in
 * step.
 */
using Microsoft.Office.Interop.Outlook;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Policy;
using System.Windows.Forms;
using System.Xml;
using XmlDocument = System.Xml.XmlDocument;

namespace Quarono
{
	/// <summary>
	/// Property bag with no logic; rgAdbooks holds rows of strings as a list of lists, and nothing
	/// here checks their shape or size.
	/// </summary>
	class adbTree
	{
		public string workingabid { get; set; }
		public int nType { get; set; }
		public List<List<string>> rgAdbooks { get; set; }
	}
	/// <summary>
	/// Property bag that pairs a version number with a checksum string; nothing here validates or
	/// computes either value.
	/// </summary>
	class adbInfo
	{
		public int ver { get; set; }
		public string checksum { get; set; }
	}
	/// <summary>
	/// Each field is set only in the constructor and read back only through PropertyValues, so an
	/// instance does not change after it is built.
	/// </summary>
	class ContactItem
	{
		private string g_szHomeAddressCountry;
		private string g_szHomeAddressCity;
		private string g_szHomeAddressStreet;
		private string g_szHomeAddressPostalCode;
		private string g_szBusinessAddressCountry;
		private string g_szBusinessAddressCity;
		private string g_szBusinessAddressStreet;
		private string g_szBusinessAddressPostalCode;
		private string g_szEmail1Address;
		private string g_szEmail2Address;
		private string g_szEmail3Address;
		private string g_szHomeTelephoneNumber;
		private string g_szHome2TelephoneNumber;
		private string g_szBusinessTelephoneNumber;
		private string g_szBusiness2TelephoneNumber;
		private string g_szMobileTelephoneNumber;
		private string g_szHomeFaxNumber;
		private string g_szBusinessFaxNumber;
		private string g_szFirstName;
		private string g_szLastName;
		private string g_szNickName;
		private string g_szJobTitle;
		/// <summary>
		/// Holds one of three OlGender members chosen by the constructor, or the enum's default
		/// value when the code is not recognized.
		/// </summary>
		private OlGender g_stGender;
		private string g_szPersonalHomePage;
		private string g_szBusinessHomePage;
		private string g_szCompanyName;
		private string g_szDepartment;
		private string g_szBody;

		/// <summary>
		/// Each string argument except gender goes through Trim, so a null there throws
		/// NullReferenceException before the object is complete; callers must pass empty strings
		/// for absent fields. gender itself is never trimmed.
		/// </summary>
		public ContactItem(string homeAddressCountry, string homeAddressCity, string homeAddressStreet, string homeAddressPostalCode, 
			string businessAddressCountry, string businessAddressCity, string businessAddressStreet, string businessAddressPostalCode, 
			string email1Address , string email2Address, string email3Address,
			string homeTelephoneNumber,string home2TelephoneNumber, string businessTelephoneNumber,string business2TelephoneNumber, 
			string mobileTelephoneNumber, string homeFaxNumber, string businessFaxNumber, 
			string firstName, string lastName, string nickName, string jobTitle, string gender, 
			string personalHomePage, string businessHomePage, string companyName, string department, string body)
		{
			g_szHomeAddressCountry = homeAddressCountry.Trim();
			g_szHomeAddressCity = homeAddressCity.Trim();
			g_szHomeAddressStreet = homeAddressStreet.Trim();
			g_szHomeAddressPostalCode = homeAddressPostalCode.Trim();
			g_szBusinessAddressCountry = businessAddressCountry.Trim();
			g_szBusinessAddressCity = businessAddressCity.Trim();
			g_szBusinessAddressStreet = businessAddressStreet.Trim();
			g_szBusinessAddressPostalCode = businessAddressPostalCode.Trim();
			g_szEmail1Address= email1Address.Trim();
			g_szEmail2Address= email2Address.Trim();
			g_szEmail3Address= email3Address.Trim();
			g_szHomeTelephoneNumber= homeTelephoneNumber.Trim();
			g_szHome2TelephoneNumber = home2TelephoneNumber.Trim();
			g_szBusinessTelephoneNumber = businessTelephoneNumber.Trim();
			g_szBusiness2TelephoneNumber = business2TelephoneNumber.Trim();
			g_szMobileTelephoneNumber = mobileTelephoneNumber.Trim();
			g_szHomeFaxNumber = homeFaxNumber.Trim();
			g_szBusinessFaxNumber = businessFaxNumber.Trim();
			g_szFirstName = firstName.Trim();
			g_szLastName = lastName.Trim();
			g_szNickName = nickName.Trim();
			g_szJobTitle = jobTitle.Trim();


			// Only the first character of gender is read: "0" gives olFemale and "1" gives olMale,
			// so "10" counts as male. A non-empty code with any other first character, such as "
			// 1" with a leading space, matches neither branch and leaves the field at its default
			// value.
			if (!string.IsNullOrEmpty(gender))
			{
				if (gender[0] == '0')
				{
					g_stGender = OlGender.olFemale;
				}
				else if (gender[0] == '1')
				{
					g_stGender = OlGender.olMale;
				}
			}
			else
			{
				// Both null and empty gender land here.
				g_stGender = OlGender.olUnspecified;
			}

			g_szPersonalHomePage = personalHomePage.Trim();
			g_szBusinessHomePage = businessHomePage.Trim();
			g_szCompanyName = companyName.Trim();
			g_szDepartment = department.Trim();
			g_szBody = body.Trim();
		}

		/// <summary>
		/// ToList builds a new list on every call, so callers can edit the result without touching
		/// the shared static table.
		/// </summary>
		public static List<string> M2KContactProperties { get { return g_szM2KContactProperties.ToList(); }}
		/// <summary>
		/// Hands out the shared static array typed as object, with no copy; its 28 names line up
		/// index by index with PropertyValues.
		/// </summary>
		public static object PropertyReferences { get { return g_pszPropertyReferences; }}
		/// <summary>
		/// Returns the static array itself, not a copy, so a write by any caller changes it for
		/// every ContactItem. It has 29 entries because Birthday follows Gender. From index 23 on,
		/// each heading therefore sits one position after the value it names in PropertyValues:
		/// PersonalHomePage is value 23 but heading 24.
		/// </summary>
		public static string[] FieldHeadings { get { return g_pszProperties; }}
		/// <summary>
		/// Builds a fresh 28-element array on every read, in the same order as
		/// g_pszPropertyReferences. Gender is stored boxed as its OlGender value and the rest as
		/// trimmed strings. The array is exposed as object, so callers must cast it to object[] to
		/// index it.
		/// </summary>
		public object PropertyValues { get { return new object[]
		{g_szHomeAddressCountry,
		g_szHomeAddressCity,
		g_szHomeAddressStreet,
		g_szHomeAddressPostalCode,
		g_szBusinessAddressCountry,
		g_szBusinessAddressCity,
		g_szBusinessAddressStreet,
		g_szBusinessAddressPostalCode,
		g_szEmail1Address,
		g_szEmail2Address,
		g_szEmail3Address,
		g_szHomeTelephoneNumber,
		g_szHome2TelephoneNumber,
		g_szBusinessTelephoneNumber,
		g_szBusiness2TelephoneNumber,
		g_szMobileTelephoneNumber,
		g_szHomeFaxNumber,
		g_szBusinessFaxNumber,
		g_szFirstName,
		g_szLastName,
		g_szNickName,
		g_szJobTitle,
		g_stGender,
		g_szPersonalHomePage,
		g_szBusinessHomePage,
		g_szCompanyName,
		g_szDepartment,
		g_szBody}; }}

		/// <summary>
		/// Column keys in an order of their own that differs from g_pszProperties. Several entries
		/// have no matching field in this class, such as path, id, lang, photo, custom1 to custom8,
		/// and the messenger and extra mobile or mail keys.
		/// </summary>
		private static readonly string[] g_szM2KContactProperties=
		{
			"path",
			"id",
			Constants.g_szNickName,
			"lang",
			Constants.g_szEmail1Address,
			Constants.g_szFirstName, 
			Constants.g_szLastName,
			Constants.g_szGender,
			Constants.g_szBirthday,
			Constants.g_szBody,
			"photo",
			"occupation",
			"country","custom1","custom2","custom3","custom4","custom5","custom6","custom7","custom8",
			"home_orgname",
			Constants.g_szHomeAddressCountry,Constants.g_szHomeAddressPostalCode,Constants.g_szHomeAddressCity,Constants.g_szHomeAddressStreet,
			Constants.g_szPersonalHomePage,
			Constants.g_szHomeTelephoneNumber,Constants.g_szHome2TelephoneNumber,
			Constants.g_szHomeFaxNumber,Constants.g_szMobileTelephoneNumber,"home_mobile2", 
			Constants.g_szEmail2Address,
			"home_mail2","home_icq","home_aim","home_msn","home_skype","home_yahoo","home_oicq","home_other1","home_other2",
			"home_dept","home_title",
			Constants.g_szCompanyName,
			Constants.g_szBusinessAddressCountry,Constants.g_szBusinessAddressPostalCode,Constants.g_szBusinessAddressCity,Constants.g_szBusinessAddressStreet,
			Constants.g_szBusinessHomePage,
			Constants.g_szBusinessTelephoneNumber,Constants.g_szBusiness2TelephoneNumber,
			Constants.g_szBusinessFaxNumber,
			"comp_mobile1","comp_mobile2", 
			Constants.g_szEmail3Address,
			"comp_mail2","comp_icq","comp_aim","comp_msn","comp_skype","comp_yahoo","comp_oicq","comp_other1","comp_other2",
			Constants.g_szDepartment,Constants.g_szJobTitle 
		};

		/// <summary>
		/// Same order as PropertyValues except for the extra Birthday heading after Gender;
		/// ContactItem has no birthday field.
		/// </summary>
		private static readonly string[] g_pszProperties=
		{
			Constants.g_szHomeAddressCountry,
			Constants.g_szHomeAddressCity,
			Constants.g_szHomeAddressStreet,
			Constants.g_szHomeAddressPostalCode,
			Constants.g_szBusinessAddressCountry,
			Constants.g_szBusinessAddressCity,
			Constants.g_szBusinessAddressStreet,
			Constants.g_szBusinessAddressPostalCode,
			Constants.g_szEmail1Address,
			Constants.g_szEmail2Address,
			Constants.g_szEmail3Address,
			Constants.g_szHomeTelephoneNumber,
			Constants.g_szHome2TelephoneNumber,
			Constants.g_szBusinessTelephoneNumber,
			Constants.g_szBusiness2TelephoneNumber,
			Constants.g_szMobileTelephoneNumber,
			Constants.g_szHomeFaxNumber,
			Constants.g_szBusinessFaxNumber,
			Constants.g_szFirstName,
			Constants.g_szLastName,
			Constants.g_szNickName,
			Constants.g_szJobTitle,
			Constants.g_szGender,
			Constants.g_szBirthday,
			Constants.g_szPersonalHomePage,
			Constants.g_szBusinessHomePage,
			Constants.g_szCompanyName,
			Constants.g_szDepartment,
			Constants.g_szBody
		};
        /// <summary>
        /// One reference name for each value in PropertyValues, in the same order and with no
        /// Birthday entry. Adding a field means adding it at the same index here and in
        /// PropertyValues.
        /// </summary>
        private static readonly string[] g_pszPropertyReferences =
        {
			Constants.g_szHomeAddressCountryRef,
			Constants.g_szHomeAddressCityRef,
			Constants.g_szHomeAddressStreetRef,
			Constants.g_szHomeAddressPostalCodeRef,
			Constants.g_szBusinessAddressCountryRef,
			Constants.g_szBusinessAddressCityRef,
			Constants.g_szBusinessAddressStreetRef,
			Constants.g_szBusinessAddressPostalCodeRef,
			Constants.g_szEmail1AddressRef,
			Constants.g_szEmail2AddressRef,
			Constants.g_szEmail3AddressRef,
			Constants.g_szHomeTelephoneNumberRef,
			Constants.g_szHome2TelephoneNumberRef,
			Constants.g_szBusinessTelephoneNumberRef,
			Constants.g_szBusiness2TelephoneNumberRef,
			Constants.g_szMobileTelephoneNumberRef,
			Constants.g_szHomeFaxNumberRef,
			Constants.g_szBusinessFaxNumberRef,
			Constants.g_szFirstNameRef,
			Constants.g_szLastNameRef,
			Constants.g_szNickNameRef,
			Constants.g_szJobTitleRef,
			Constants.g_szGenderRef,
			Constants.g_szPersonalHomePageRef,
			Constants.g_szBusinessHomePageRef,
			Constants.g_szCompanyNameRef,
			Constants.g_szDepartmentRef,
			Constants.g_szBodyRef
		};
	}
}
