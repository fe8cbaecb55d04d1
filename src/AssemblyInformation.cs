/*
 * Reads standard assembly-level metadata attributes from a wrapped Assembly through reflection and
 * exposes each one as a string property. A missing attribute gives an empty string. Two static
 * accessors cache wrappers for the calling assembly and the entry assembly. GetValues copies every
 * property into a VariableCollection keyed by property name, so other code can read the metadata
 * as variables. No property caches its result: each read queries the attributes again.
 */
using System;
using System.Reflection;

namespace Syvidex
{
	public class AssemblyInformation
	{
		#region Private Members

		private Assembly asm;
		/// <summary>
		/// Cached wrapper for the assembly that last read Calling; it is replaced when a different
		/// assembly reads the property.
		/// </summary>
		private static AssemblyInformation calling = null;
		private static AssemblyInformation entry = null;

		#endregion
		#region Static Constructors

		public static AssemblyInformation Calling
		{
			get
			{
				// GetCallingAssembly here yields the assembly whose code called this getter.
				// Comparing it with the cached wrapper's assembly stops one caller from getting
				// another caller's metadata.
				if (calling == null || calling.asm != Assembly.GetCallingAssembly())
					calling = new AssemblyInformation(Assembly.GetCallingAssembly());
				return calling;
			}
		}

		public static AssemblyInformation Entry
		{
			get
			{
				// The entry wrapper is built once and never refreshed. GetEntryAssembly can return
				// null, for example when managed code is started from unmanaged code, so the
				// calling assembly is used in that case.
				if (entry == null)
					entry = new AssemblyInformation(Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly());
				return entry;
			}
		}

		#endregion
		#region Constructors

		public AssemblyInformation(Assembly asm)
		{
			this.asm = asm;
		}

		#endregion
		#region Methods

		/// <summary>
		/// The keys match the property names exactly, so looking up "Version" in the result gives
		/// the same string as the Version property.
		/// </summary>
		public IVariables GetValues()
		{
			VariableCollection vars = new VariableCollection();

			vars["Title"] = Title;
			vars["Description"] = Description;
			vars["Configuration"] = Configuration;
			vars["Company"] = Company;
			vars["Product"] = Product;
			vars["Copyright"] = Copyright;
			vars["Trademark"] = Trademark;
			vars["Culture"] = Culture;
			vars["Version"] = Version;
			vars["FileVersion"] = FileVersion;
			vars["InformationalVersion"] = InformationalVersion;

			return vars;
		}

		#endregion
		#region Properties

		public string Title
		{
			get
			{
				// Only the first matching attribute is used, and false skips inherited attributes.
				// When the attribute is absent the property gives String.Empty; the other
				// attribute-based properties below follow the same pattern.
				Object[] o = asm.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
				if (o.Length > 0)
					return ((AssemblyTitleAttribute)o[0]).Title;
				else
					return String.Empty;
			}
		}

		public string Description
		{
			get
			{
				Object[] o = asm.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
				if (o.Length > 0)
					return ((AssemblyDescriptionAttribute)o[0]).Description;
				else
					return String.Empty;
			}
		}

		public string Configuration
		{
			get
			{
				Object[] o = asm.GetCustomAttributes(typeof(AssemblyConfigurationAttribute), false);
				if (o.Length > 0)
					return ((AssemblyConfigurationAttribute)o[0]).Configuration;
				else
					return String.Empty;
			}
		}

		public string Company
		{
			get
			{
				Object[] o = asm.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
				if (o.Length > 0)
					return ((AssemblyCompanyAttribute)o[0]).Company;
				else
					return String.Empty;
			}
		}

		public string Product
		{
			get
			{
				Object[] o = asm.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
				if (o.Length > 0)
					return ((AssemblyProductAttribute)o[0]).Product;
				else
					return String.Empty;
			}
		}

		public string Copyright
		{
			get
			{
				Object[] o = asm.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
				if (o.Length > 0)
					return ((AssemblyCopyrightAttribute)o[0]).Copyright;
				else
					return String.Empty;
			}
		}

		public string Trademark
		{
			get
			{
				Object[] o = asm.GetCustomAttributes(typeof(AssemblyTrademarkAttribute), false);
				if (o.Length > 0)
					return ((AssemblyTrademarkAttribute)o[0]).Trademark;
				else
					return String.Empty;
			}
		}

		public string Culture
		{
			get
			{
				Object[] o = asm.GetCustomAttributes(typeof(AssemblyCultureAttribute), false);
				if (o.Length > 0)
					return ((AssemblyCultureAttribute)o[0]).Culture;
				else
					return String.Empty;
			}
		}

		public string Version
		{
			get
			{
				return asm.GetName().Version.ToString();

			}
		}

		public string FileVersion
		{
			get
			{
				// This reads AssemblyFileVersionAttribute, which is independent of the
				// assembly-name Version above, so the two strings can differ.
				Object[] o = asm.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
				if (o.Length > 0)
					return ((AssemblyFileVersionAttribute)o[0]).Version;
				else
					return String.Empty;
			}
		}

		public string InformationalVersion
		{
			get
			{
				Object[] o = asm.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
				if (o.Length > 0)
					return ((AssemblyInformationalVersionAttribute)o[0]).InformationalVersion;
				else
					return String.Empty;
			}
		}

		#endregion
	}
}
