using Ellemex.Recode.CommonContracts.Encoding;
using System;

namespace Ellemex.Recode.Helper
{
	/// <summary>
	/// Describes a progress spliting, since disc ripping comprises of three steps.
	/// Furhtermore supports modification in case the first step (file system analyzing) takes too long.
	/// </summary>
	internal class DiscRippingProgressSplitter
	{
		private double _import;

		public double Import
		{
			get { return _import; }
			set
			{
				double tplValue = 1 - _import;
				double frmValue = 1 - value;
				if (tplValue > 0)
				{
					Shrink /= tplValue / frmValue;
					Burn /= tplValue / frmValue;
					WriteISO /= tplValue / frmValue;
				}

				_import = value;
			}
		}
			
		public double Shrink { get; private set; }
			
		public double Burn { get; private set; }
			
		public double WriteISO { get; private set; }

		public DiscRippingProgressSplitter(TargetType target)
		{
			switch (target)
			{
				case TargetType.DISC:
				{
					Import = 0.3;   //import progress
					Shrink = 0.35;   //Progress of transcoding
					Burn = 0.35;   //CD/DVD burning progress
					WriteISO = 0;   //Progress of writing ISO
					break;
				}
				case TargetType.LocalDrive:
				{
					Import = 0.3;   //import progress
					Shrink = 0.7;   //raw transcoding progress
					Burn = 0;   //CD/DVD burning progress
					WriteISO = 0;   //Progress of writing ISO
					break;
				}
				case TargetType.ISO:
				{
					Import = 0.3;   //import progress
					Shrink = 0.5;   //Progress of transcoding
					Burn = 0;    //CD/DVD burning progress
					WriteISO = 0.2;   //Progress of writing ISO
					break;
				}
			}
		}
	}
}
