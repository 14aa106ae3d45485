// Stand-in for the EVS (vocabulary) service wrapper: codes kept by vocabulary in the in-memory Store.
using System.Collections.Generic;
using System.Linq;
using InfoWorld.EVS.CTSMAPI;
using InfoWorld.HL7.ITS;

namespace BMS.ServicesWrapper.EVS
{
    public enum MatchAlgorithm { Equals }

    public enum MatchProperty { CodeSystemDesignation }

    public class CodeFilterParameters
    {
        public string VocabularyDomain { get; set; }
        public int MaxSelectedCodes { get; set; }
        public MatchAlgorithm MatchAlgorithm { get; set; }
        public MatchProperty MatchProperty { get; set; }
        public string MatchText { get; set; }
    }

    public class CodeFilterParametersWithProperty : CodeFilterParameters
    {
        public List<string> Properties { get; set; }
    }

    public interface IEVSWrapper
    {
        List<CD> GetCodes(CodeFilterParameters filter);
        List<CD> SearchConceptsWithPaging(CodeFilterParameters filter);
        List<CDWithProperties> GetCodesWithProperties(CodeFilterParametersWithProperty filter);
        void DeleteConcept(CD concept);
    }

    public static class EVSFactory
    {
        private static readonly IEVSWrapper instance = new EVSWrapper();

        public static IEVSWrapper InstanceWindows { get { return instance; } }
        public static IEVSWrapper InstanceFromWCF { get { return instance; } }
    }

    internal class EVSWrapper : IEVSWrapper
    {
        private static IEnumerable<CDWithProperties> Domain(CodeFilterParameters filter)
        {
            List<CDWithProperties> codes;
            return Store.Codes.TryGetValue(filter.VocabularyDomain, out codes) ? codes.Take(filter.MaxSelectedCodes) : Enumerable.Empty<CDWithProperties>();
        }

        public List<CD> GetCodes(CodeFilterParameters filter)
        {
            return Store.Find(Domain(filter), c => true).Select(c => Store.Copy<CD>(c)).ToList();
        }

        /// <summary>The codes whose property named by MatchProperty equals MatchText.</summary>
        public List<CD> SearchConceptsWithPaging(CodeFilterParameters filter)
        {
            return Store.Find(Domain(filter), c => c.Properties.Any(p => p.PropertyName.text == filter.MatchProperty.ToString() && p.PropertyValue.text == filter.MatchText))
                .Select(c => Store.Copy<CD>(c)).ToList();
        }

        /// <summary>The codes with only the properties the filter names.</summary>
        public List<CDWithProperties> GetCodesWithProperties(CodeFilterParametersWithProperty filter)
        {
            var codes = Store.Find(Domain(filter), c => true);
            codes.ForEach(c => c.Properties.RemoveAll(p => !filter.Properties.Contains(p.PropertyName.text)));
            return codes;
        }

        public void DeleteConcept(CD concept)
        {
            lock (Store.Lock)
            {
                List<CDWithProperties> codes;
                if (Store.Codes.TryGetValue(concept.codeSystemName, out codes)) codes.RemoveAll(c => c.code == concept.code);
            }
        }
    }
}
