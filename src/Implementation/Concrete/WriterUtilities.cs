/*
 * Reflection helpers that read the Detail of a generic FaultException, plus functions that build
 * and parse CD codes of the form "<vistA>_<ien>".
 */
using InfoWorld.HL7.ITS;
using System;
using System.Reflection;
using System.ServiceModel;

namespace BMS.VistaWorker2.Writer.Implementation.Concrete
{
    public static class WriterUtilities
    {
        /// <summary>
        /// Found by name, so renaming GetGenericFaultExceptionDetail leaves this null.
        /// </summary>
        private static readonly MethodInfo getGenericFaultExceptionDetailMethodInfo = typeof(WriterUtilities).GetMethod("GetGenericFaultExceptionDetail", BindingFlags.Static | BindingFlags.NonPublic);

        public const char Delimiter = '_';

        public static object GetDetail(FaultException faultException)
        {
            var faultExceptionType = faultException.GetType();
            // Uses the runtime type's generic arguments. For FaultException<X> the helper runs
            // with T = X; a non-generic FaultException gives MakeGenericMethod no arguments, so it
            // throws.
            return getGenericFaultExceptionDetailMethodInfo.MakeGenericMethod(faultExceptionType.GetGenericArguments()).Invoke(null, new object[] { faultException });
        }

        private static object GetGenericFaultExceptionDetail<T>(FaultException faultException)
        {
            return ((FaultException<T>)faultException).Detail;
        }

        public static bool VistAEqual(string vistA, CD cd)
        {
            // Plain prefix check: "500" also matches "5001_7".
            return cd.code.StartsWith(vistA);
        }

        public static string MakeCDCode(string vistA, string ien)
        {
            // For example, "500" and "12" give "500_12".
            return string.Format("{0}{1}{2}", vistA, Delimiter, ien);
        }

        public static string GetIen(string vistA, CD cd)
        {
            // Skips the prefix plus one delimiter character, so "500_12" with "500" gives "12".
            return cd.code.Substring(vistA.Length + 1);
        }
    }
}
