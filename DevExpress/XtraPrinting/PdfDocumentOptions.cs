/*
 * Holds the text metadata for a PDF export: author, application, title, subject and keywords. A
 * static constructor builds a shared producer string once per type. Assign copies all five values
 * from another instance, and Clone builds a new instance and fills it through Assign.
 */
using System;
using System.ComponentModel;
namespace DevExpress.XtraPrinting {
	#region PdfDocumentOptions
	[
	TypeConverter(typeof(DevExpress.XtraPrinting.Native.LocalizableObjectConverter)), 
	DXDisplayName(typeof(DevExpress.Utils.ResFinder), "PropertyNamesRes", "DevExpress.XtraPrinting.PdfDocumentOptions")
	]
	public class PdfDocumentOptions : ICloneable {
		/// <summary>
		/// Each field starts as an empty string to match the DefaultValue("") attribute on its
		/// property. The setters do no checks, so a null assigned through a property is stored as
		/// is.
		/// </summary>
		string author = String.Empty;
		string application = String.Empty;
		string title = String.Empty;
		string subject = String.Empty;
		string keywords = String.Empty;
		const string productName = "Sample Components Ltd. XtraPrinting (tm)";
		/// <summary>
		/// Set once in the static constructor, before any member of the type is first used, and
		/// shared by all instances.
		/// </summary>
		public static readonly string Producer;
		static PdfDocumentOptions() {
			string buildNumber = "8.3.1.0";
			buildNumber = "v" + buildNumber.Remove(buildNumber.Length - 2, 2);
			Producer = productName + " " + buildNumber;
		}
		[DefaultValue(""), 
		Description("Gets or sets the name to be added as an Author property of the resulting PDF file."), 
		Localizable(true),
		DXDisplayName(typeof(DevExpress.Utils.ResFinder), "PropertyNamesRes", "DevExpress.XtraPrinting.PdfDocumentOptions.Author")
		]
		public string Author {
			get { return author; }
			set { author = value; }
		}
		[
		DefaultValue(""), 
		Description("Gets or sets the name to be added as an Application property of the resulting PDF file."), 
		Localizable(true),
		DXDisplayName(typeof(DevExpress.Utils.ResFinder), "PropertyNamesRes", "DevExpress.XtraPrinting.PdfDocumentOptions.Application")
		]
		public string Application {
			get { return application; }
			set { application = value; }
		}
		[
		DefaultValue(""), 
		Description("Gets or sets the name to be added as a Title property of the resulting PDF file."), 
		Localizable(true),
		DXDisplayName(typeof(DevExpress.Utils.ResFinder), "PropertyNamesRes", "DevExpress.XtraPrinting.PdfDocumentOptions.Title")
		]
		public string Title {
			get { return title; }
			set { title = value; }
		}
		[
		DefaultValue(""), 
		Description("Gets or sets the name to be added as a Subject property of the resulting PDF file."), 
		Localizable(true),
		DXDisplayName(typeof(DevExpress.Utils.ResFinder), "PropertyNamesRes", "DevExpress.XtraPrinting.PdfDocumentOptions.Subject")
		]
		public string Subject {
			get { return subject; }
			set { subject = value; }
		}
		[
		DefaultValue(""), 
		Description("Gets or sets the name to be added as a Keywords property of the resulting PDF file."), 
		Localizable(true),
		DXDisplayName(typeof(DevExpress.Utils.ResFinder), "PropertyNamesRes", "DevExpress.XtraPrinting.PdfDocumentOptions.Keywords")
		]
		public string Keywords {
			get { return keywords; }
			set { keywords = value; }
		}
		/// <summary>
		/// Reads the other instance's fields directly, not its properties, and overwrites all five
		/// values here, nulls included. Only a null argument is rejected.
		/// </summary>
		public void Assign(PdfDocumentOptions documentOptions) {
			if(documentOptions == null)
				throw new ArgumentNullException("documentOptions");
			author = documentOptions.author;
			application = documentOptions.application;
			title = documentOptions.title;
			subject = documentOptions.subject;
			keywords = documentOptions.keywords;
		}
		#region ICloneable Members
		/// <summary>
		/// Goes through Assign, so a field added later is cloned only if Assign copies it too.
		/// </summary>
		public object Clone() {
			PdfDocumentOptions clone = new PdfDocumentOptions();
			clone.Assign(this);
			return clone;
		}
		#endregion
	}
	#endregion
}
