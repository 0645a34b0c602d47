using System.ComponentModel;

using DevExpress.Utils;
using DevExpress.Utils.Design;
using DevExpress.Utils.Drawing;
#if (!SL)
	using System.Xml.Serialization;
	using System.Drawing.Design;
	using DevExpress.Utils.Win.Design;
	
#else
#endif
namespace DevExpress.Utils
{
	[ TypeConverter(typeof(UniversalTypeConverterEx)) ]
	public class SerializableAppearanceObject : AppearanceObject {
		public SerializableAppearanceObject() : base() { }
	}
}
