/*
 * Holds the CPU priority choice and a processor affinity bitmask, serializes both as attributes,
 * and offers a static method that applies the globally stored performance options to the running
 * process. ApplyCPUPerformanceValues reads Locator.Options rather than any instance, so it must
 * run after those options are loaded. Any failure is swallowed and reported as false.
 */
using Ellemex.Recode.Utilities;
using Ellemex.Recode.ViewModels;
using System;
using System.Xml.Linq;

namespace Ellemex.Recode.Helper.SubOptions
{
    public class RecodeOptionsPerformance
    {
        public CPUPriorityOption CPUPriority { get; set; }
        public Int64 ProcessorAffinityMask { get; set; }

        /// <summary>
        /// One bit per logical processor: with 8 processors, (1 &lt;&lt; 8) - 1 = 255, bits 0 to 7.
        /// At 64 or more processors all bits are set via -1, because C# masks a 64-bit shift count
        /// to six bits, so 1 &lt;&lt; 64 would give 1 and the mask would be 0.
        /// </summary>
        public static Int64 MaxAffinityMask = Environment.ProcessorCount >= 64 ? -1L : ((Int64)1 << Environment.ProcessorCount) - 1;
        static public bool CanChangeSettings { get; set; }
        
        public RecodeOptionsPerformance()
        {
            CPUPriority = CPUPriorityOption.Low;
            // Defaults to every processor the mask covers, at the lowest priority option.
            ProcessorAffinityMask = MaxAffinityMask;
        }

        public XElement XmlSerialize(string name)
        {
            return new XElement(name,
                new XAttribute("CPUPriority", CPUPriority),
                new XAttribute("ProcessorAffinityMask", ProcessorAffinityMask));
        }

        public void XmlDeserialize(XElement xmlElement)
        {
            if (xmlElement != null)
            {
                CPUPriority = xmlElement.GetEnumAttribute<CPUPriorityOption>("CPUPriority", CPUPriority);
                ProcessorAffinityMask = xmlElement.GetLongAttribute("ProcessorAffinityMask", ProcessorAffinityMask);
            }
        }

        public static bool ApplyCPUPerformanceValues()
        {
            try
            {
                if (Locator.Options != null)
                {
                    // Zero and negative masks are skipped, which includes the -1 default on
                    // machines with 64 or more processors; priority is still applied below.
                    if (Locator.Options.PerformanceOptions.ProcessorAffinityMask > 0)
                    {
                        // Bits above the processor count are cleared: a stored 0xFFFF on a
                        // 4-processor machine becomes 0xF.
                        IntPtr currProcessorAffinity = (IntPtr)(Locator.Options.PerformanceOptions.ProcessorAffinityMask & MaxAffinityMask);

                        System.Diagnostics.Process.GetCurrentProcess().ProcessorAffinity = currProcessorAffinity;

                        //Threads' affinity must be explicitly set if multiple threads expected
                        for (int i = 0; i < System.Diagnostics.Process.GetCurrentProcess().Threads.Count; i++)
                        {
                            try
                            {
                                System.Diagnostics.Process.GetCurrentProcess().Threads[i].ProcessorAffinity = currProcessorAffinity;
                            }
                            catch (Exception)
                            {
                                // A thread may have exited meanwhile; continue with the remaining ones
                            }
                        }

                    }
                    // Low maps to the Idle priority class; an enum value with no case leaves the
                    // priority unchanged.
                    switch (Locator.Options.PerformanceOptions.CPUPriority)
                    {
                        case CPUPriorityOption.AboveNormal:
                            System.Diagnostics.Process.GetCurrentProcess().PriorityClass = System.Diagnostics.ProcessPriorityClass.AboveNormal;
                            break;
                        case CPUPriorityOption.Normal:
                            System.Diagnostics.Process.GetCurrentProcess().PriorityClass = System.Diagnostics.ProcessPriorityClass.Normal;
                            break;
                        case CPUPriorityOption.BelowNormal:
                            System.Diagnostics.Process.GetCurrentProcess().PriorityClass = System.Diagnostics.ProcessPriorityClass.BelowNormal;
                            break;
                        case CPUPriorityOption.High:
                            System.Diagnostics.Process.GetCurrentProcess().PriorityClass = System.Diagnostics.ProcessPriorityClass.High;
                            break;
                        case CPUPriorityOption.Low:
                            System.Diagnostics.Process.GetCurrentProcess().PriorityClass = System.Diagnostics.ProcessPriorityClass.Idle;
                            break;
                    }
                    // True means the options existed and every step before this returned without
                    // an exception.
                    return true;
                }
            }
            catch (Exception)
            {
                // Do not throw. This function is used to set the priority, if this fails, we dont want to break the flow
            }
            return false;
        }
    }
}
