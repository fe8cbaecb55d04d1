/*
 * Abstract base for EPC identity wrappers that holds the shared EPCCode, exposes its identity type
 * and renders it as text or a URN. Only the raw URN format is handled here.
 */
using System;

namespace Syvidex.EPC
{
	public abstract class EPCData
	{
		protected EPCCode code;

		public EPCData()
		{
			code = new EPCCode();
		}
		
		public IdentityType Type
		{
			get
			{
				return code.Type;
			}
		}

		public override string ToString()
		{
			return code.ToString();
		}
		
		public virtual string ToUrnString(EpcUrnFormat format)
		{
			// The raw form appends the code's ToString text to the fixed prefix. Any other format
			// throws unless a subclass handles it first.
			if (format == EpcUrnFormat.Raw) return "urn:epc:raw:96.x" + code;
			throw new Exception(string.Format("The URN format \"{0}\" is not supported by this implementation.", format));
		}
		
		public virtual string ToUrnString()
		{
			return this.ToUrnString(EpcUrnFormat.Raw);
		}
		
		public EPCCode Code
		{
			get
			{
				return code;
			}
		}
	}
}
