using System.Collections.Generic;
using System.Linq;
using BMS.ServicesWrapper.EVS;
using BMS.VistaWorker2.Writer.Implementation.Concrete.Dal;
using InfoWorld.HL7.ITS;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.DalCached
{
	/// <summary>
	/// Caches one site vocabulary: only this site's codes ("&lt;site code&gt;_&lt;ien&gt;"), keyed
	/// by the IEN they carry.
	/// </summary>
	public class SiteEvsCachedDal : BaseCachedDal<CD>
	{
		private readonly string codeSystemName;

		public SiteEvsCachedDal(GlobalEvsDal dal)
			: base(dal)
		{
			this.codeSystemName = dal.CodeSystemName;
		}

		protected override Dictionary<string, CD> InitCache()
		{
			var prefix = WriterUtilities.MakeCDCode(Site.Code, string.Empty);
			return EVS.GetCodes(new CodeFilterParameters { VocabularyDomain = codeSystemName, MaxSelectedCodes = int.MaxValue })
				.Where(s => WriterUtilities.VistAEqual(prefix, s))
				.ToDictionary(s => WriterUtilities.GetIen(Site.Code, s));
		}
	}
}
