/*
 * Holds six on/off flags that say which appearance properties an appearance should apply: fore
 * color, back color, border color, text options, font and image. It reports each flag change
 * through the base options' change mechanism. Every property setter returns early when the value
 * is unchanged; otherwise it stores the value and raises OnChanged with the option name and the
 * old and new values. Assign copies a source's flags inside a BeginUpdate/EndUpdate pair and
 * writes the fields directly. AppearanceOptionsEx adds a HighPriority flag and extends reset,
 * lookup and copying around the base versions.
 */
using System;
using System.ComponentModel;
using DevExpress.Utils.Controls;
using DevExpress.Utils.Serializing;

namespace DevExpress.Utils {
	public class AppearanceOptions : BaseOptions {
		/// <summary>
		/// One instance is created when the type is first used and returned by Empty on every call,
		/// so all callers share the same object.
		/// </summary>
		private static AppearanceOptions empty = new AppearanceOptions();
		[Description("Returns an AppearanceOptions object whose settings are not initialized.")]
		public static AppearanceOptions Empty { get { return empty; } }
		/// <summary>
		/// All six flags start false, which matches the DefaultValue(false) attributes on their
		/// properties.
		/// </summary>
		bool useForeColor, useBackColor, useImage, useFont, useBorderColor, useTextOptions;
		public AppearanceOptions() : base() { }
		protected internal virtual void OnChanged(BaseOptionChangedEventArgs e) {
			base.OnChanged(e);
		}
		/// <summary>
		/// These attach and detach handlers on the base class's ChangedCore event.
		/// </summary>
		protected internal void AddChangedCoreHandler(BaseOptionChangedEventHandler handler) {
			ChangedCore += handler;
		}
		protected internal void RemoveChangedCoreHandler(BaseOptionChangedEventHandler handler) {
			ChangedCore -= handler;
		}
		/// <summary>
		/// Writes the fields directly rather than through the properties, so clearing the flags
		/// raises no change notification.
		/// </summary>
		protected internal virtual void ResetOptions() {
			this.useTextOptions = false;
			this.useBorderColor = false;
			this.useForeColor = false;
			this.useBackColor = false;
			this.useImage = false;
			this.useFont = false;
		}
		/// <summary>
		/// Compares only the six flags. AppearanceOptionsEx does not override this, so its
		/// HighPriority is never part of the comparison. A null argument throws when its fields are
		/// read.
		/// </summary>
		public virtual bool IsEqual(AppearanceOptions options) {
			return this.useTextOptions == options.useTextOptions && this.useBorderColor == options.useBorderColor &&
				this.useForeColor == options.useForeColor && this.useBackColor == options.useBackColor &&
				this.useImage == options.useImage && this.useFont == options.useFont;
		}
		/// <summary>
		/// Both operands are typed object, so this is a reference comparison, not string equality.
		/// </summary>
		protected bool IsEqual(object x, object y) { return x == (object)y; }
		/// <summary>
		/// Maps an option name to its flag. Because IsEqual compares references, a name matches
		/// only when it is the same instance as the AppearanceObject constant. For example, a name
		/// with equal text built at run time falls through every check to the ArgumentException.
		/// </summary>
		protected internal virtual bool GetOptionValue(string name) {
			if(IsEqual(name, AppearanceObject.optUseBackColor)) return UseBackColor;
			if(IsEqual(name, AppearanceObject.optUseTextOptions)) return UseTextOptions;
			if(IsEqual(name, AppearanceObject.optUseForeColor)) return UseForeColor;
			if(IsEqual(name, AppearanceObject.optUseBorderColor)) return UseBorderColor;
			if(IsEqual(name, AppearanceObject.optUseImage)) return UseImage;
			if(IsEqual(name, AppearanceObject.optUseFont)) return UseFont;
			throw new ArgumentException("Wrong option name", name);
		}
		[XtraSerializableProperty, DefaultValue(false), DescriptionAttribute("Gets or sets whether to use the AppearanceObject.ForeColor property value.")]
		public virtual bool UseForeColor {
			get { return useForeColor; }
			set {
				// The early return means that assigning the current value raises no OnChanged.
				if(UseForeColor == value) return;
				bool oldValue = UseForeColor;
				this.useForeColor = value;
				OnChanged(AppearanceObject.optUseForeColor, oldValue, UseForeColor);
			}
		}
		[XtraSerializableProperty, DefaultValue(false), DescriptionAttribute("Gets or sets whether to use the AppearanceObject.TextOptions property value.")]
		public virtual bool UseTextOptions {
			get { return useTextOptions; }
			set {
				if(UseTextOptions == value) return;
				bool oldValue = UseTextOptions;
				this.useTextOptions = value;
				OnChanged(AppearanceObject.optUseTextOptions, oldValue, UseTextOptions);
			}
		}
		[XtraSerializableProperty, DefaultValue(false), DescriptionAttribute("Gets or sets whether to use the AppearanceObject.BorderColor property value.")]
		public virtual bool UseBorderColor {
			get { return useBorderColor; }
			set {
				if(UseBorderColor == value) return;
				bool oldValue = UseBorderColor;
				this.useBorderColor = value;
				OnChanged(AppearanceObject.optUseBorderColor, oldValue, UseBorderColor);
			}
		}
		[XtraSerializableProperty, DefaultValue(false), DescriptionAttribute("Gets or sets whether to use the AppearanceObject.BackColor property value.")]
		public virtual bool UseBackColor {
			get { return useBackColor; }
			set {
				if(UseBackColor == value) return;
				bool oldValue = UseBackColor;
				this.useBackColor = value;
				OnChanged(AppearanceObject.optUseBackColor, oldValue, UseBackColor);
			}
		}
		[XtraSerializableProperty, DefaultValue(false), RefreshProperties(RefreshProperties.All), DescriptionAttribute("Gets or sets whether to use the AppearanceObject.Image property value.")]
		public virtual bool UseImage {
			get { return useImage; }
			set {
				if(UseImage == value) return;
				bool oldValue = UseImage;
				this.useImage = value;
				OnChanged(AppearanceObject.optUseImage, oldValue, UseImage);
			}
		}
		[XtraSerializableProperty, DefaultValue(false), DescriptionAttribute("Gets or sets whether to use the AppearanceObject.Font property value.")]
		public virtual bool UseFont {
			get { return useFont; }
			set {
				if(UseFont == value) return;
				bool oldValue = UseFont;
				this.useFont = value;
				OnChanged(AppearanceObject.optUseFont, oldValue, UseFont);
			}
		}
		/// <summary>
		/// The finally block pairs EndUpdate with BeginUpdate even on the early return or an
		/// exception. Fields are written directly, bypassing the setters' per-flag OnChanged calls.
		/// </summary>
		public override void Assign(BaseOptions options) {
			BeginUpdate();
			try {
				base.Assign(options);
				AppearanceOptions source = options as AppearanceOptions;
				// A source of another BaseOptions type gets only what base.Assign handled, and
				// these flags stay untouched.
				if(source == null) return;
				this.useForeColor = source.UseForeColor;
				this.useBackColor = source.UseBackColor;
				this.useBorderColor = source.UseBorderColor;
				this.useTextOptions = source.UseTextOptions;
				this.useFont = source.UseFont;
				this.useImage = source.UseImage;
			}
			finally {
				EndUpdate();
			}
		}
		protected internal bool ShouldSerialize() {
			return base.ShouldSerialize();
		}
	}
	public class AppearanceOptionsEx : AppearanceOptions {
		bool highPriority;
		protected internal override void ResetOptions() {
			base.ResetOptions();
			this.highPriority = false;
		}
		[DefaultValue(false), XtraSerializableProperty, DescriptionAttribute("Gets or sets whether the settings specified by the current appearance object have the highest priority.")]
		public virtual bool HighPriority {
			get { return highPriority; }
			set {
				if(HighPriority == value) return;
				bool oldValue = HighPriority;
				this.highPriority = value;
				OnChanged(AppearanceObject.optHighPriority, oldValue, HighPriority);
			}
		}
		/// <summary>
		/// Checks its own option first, then defers to the base lookup, which throws for any other
		/// unknown name.
		/// </summary>
		protected internal override bool GetOptionValue(string name) {
			if(IsEqual(name, AppearanceObject.optHighPriority)) return HighPriority;
			return base.GetOptionValue(name);
		}
		public override void Assign(BaseOptions options) {
			BeginUpdate();
			try {
				base.Assign(options);
				// When the source is a plain AppearanceOptions, the six base flags are copied but
				// highPriority keeps its current value.
				AppearanceOptionsEx source = options as AppearanceOptionsEx;
				if(source != null) {
					this.highPriority = source.HighPriority;
				}
			}
			finally {
				EndUpdate();
			}
		}
	}
}
