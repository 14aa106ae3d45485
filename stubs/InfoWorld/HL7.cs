// Stand-in for the InfoWorld HL7 data types (II, CD, ED, ST) that the bed-management services exchange.
namespace InfoWorld.HL7.ITS
{
    /// <summary>Instance identifier: a root (domain or site) and an extension.</summary>
    public class II
    {
        public II() { }
        public II(string root) { this.root = root; }
        public II(string root, string extension) { this.root = root; this.extension = extension; }

        public string root { get; set; }
        public string extension { get; set; }
    }

    /// <summary>Coded value of a vocabulary.</summary>
    public class CD
    {
        public CD() { }

        public CD(string code, string codeSystem, string codeSystemName, string codeSystemVersion, string displayName, string originalText, object translation, object qualifier)
        {
            this.code = code;
            this.codeSystem = codeSystem;
            this.codeSystemName = codeSystemName;
            this.displayName = displayName;
        }

        public string code { get; set; }
        public string codeSystem { get; set; }
        public string codeSystemName { get; set; }
        public string displayName { get; set; }
    }

    /// <summary>Encapsulated data.</summary>
    public class ED
    {
    }

    /// <summary>Character string.</summary>
    public class ST
    {
        public string text { get; set; }
    }
}

namespace InfoWorld.EVS.CTSMAPI
{
    using System.Collections.Generic;
    using InfoWorld.HL7.ITS;

    /// <summary>A vocabulary code together with its named properties.</summary>
    public class CDWithProperties : CD
    {
        public List<ConceptProperty> Properties { get; set; } = new List<ConceptProperty>();
    }

    public class ConceptProperty
    {
        public ST PropertyName { get; set; }
        public ST PropertyValue { get; set; }
    }
}

namespace InfoWorld.Tracing
{
    using System;
    using System.Diagnostics;
    using System.Reflection;

    /// <summary>Stand-in for the InfoWorld method tracer: entry and exit lines on System.Diagnostics.Trace.</summary>
    public static class IWTrace
    {
        public static bool IsEntryEnabled { get; set; }
        public static bool IsExitEnabled { get; set; }

        public static void Entry(MethodBase method, DateTime start)
        {
            Trace.WriteLine(string.Format("Entry {0}.{1} at {2:o}", method.DeclaringType.Name, method.Name, start));
        }

        public static void Exit(MethodBase method, DateTime end, DateTime start)
        {
            Trace.WriteLine(string.Format("Exit {0}.{1} after {2} ms", method.DeclaringType.Name, method.Name, (end - start).TotalMilliseconds));
        }
    }
}
