/*
 * Builds the code cache for one vocabulary from EVS. The vocabulary name comes from the wrapped
 * GlobalEvsDal when the object is constructed.
 */
using System.Collections.Generic;
using System.Linq;
using BMS.ServicesWrapper.EVS;
using BMS.VistaWorker2.Writer.Implementation.Concrete.Dal;
using InfoWorld.HL7.ITS;
using BMS.Facade.Data.Util;
using System;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete.DalCached
{
	public class GlobalEvsCachedDal : BaseCachedDal<CD> {
		private readonly string codeSystemName;

		public GlobalEvsCachedDal(GlobalEvsDal dal)
			: base(dal)
		{
			this.codeSystemName = dal.CodeSystemName;
		}

		protected override Dictionary<string, CD> InitCache() {
			// The name comparison ignores case. For the Encounter vocabulary, only concepts whose
			// code system designation equals the site code are loaded, so each site gets its own
			// encounter types.
			if (codeSystemName.Equals(Vocabulary.Encounter.ToString(), StringComparison.InvariantCultureIgnoreCase)) {
				var encounterTypes = EVS.SearchConceptsWithPaging(new CodeFilterParameters {
					VocabularyDomain = codeSystemName,
					MaxSelectedCodes = int.MaxValue,
					MatchAlgorithm = MatchAlgorithm.Equals,
					MatchProperty = MatchProperty.CodeSystemDesignation,
					MatchText = Site.Code
				});

				// Both branches key the cache by code, and ToDictionary throws if two entries
				// share a code.
				return encounterTypes.ToDictionary(s => s.code);
			}
			else {
				// Any other vocabulary loads all of its codes with no site filter.
				var list = EVS.GetCodes(new CodeFilterParameters {
					VocabularyDomain = codeSystemName,
					MaxSelectedCodes = int.MaxValue
				});

				return list.ToDictionary(s => s.code);
			}
		}
	}
}
