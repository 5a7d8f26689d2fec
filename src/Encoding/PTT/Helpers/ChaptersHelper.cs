/*
 * Reads and writes the chapter lists of transcoder items through their chapters option.
 * GetChapters(configurator, deep) takes the item's options, fetches the chapters option by its
 * identifier and converts it with the GetChapters extension. When deep is set, it then recurses
 * into each child configurator and appends the children's chapters after the parent's. SetChapters
 * replaces an option's chapter list as a whole. The COM references obtained on the way are
 * released after use.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NMTTranscoderLib;
using Ellemex.Recode.Helper;
using Ellemex.Recode.JobOptions;

namespace Ellemex.Recode.Encoding.PTT.Helpers
{
    public static class ChaptersHelper
    {
        /// <summary>
        /// Plain holder for one chapter entry. Start and End keep the long values the chapter
        /// option reports, with no unit conversion here.
        /// </summary>
        public class Chapter
        {
            public Chapter(string name, string language, long start, long end)
            {
                Name = name;
                Language = language;
                Start = start;
                End = end;
            }
            public string Name { get; set; }

            public string Language { get; set; }

            public long Start { get; set; }

            public long End { get; set; }
        }

        public static IEnumerable<Chapter> GetChapters(INMTranscoderItemConfigurator configurator, bool deep)
        {
            List<Chapter> chapters = new List<Chapter>();

            // Any exception while reading this item's own options is swallowed. An item without a
            // readable chapters option adds nothing, and the child walk below still runs.
            try
            {
                INMTranscoderOptions options = configurator.GetItemOptions();
                if (options != null)
                {
                    INMTranscoderOptionChapters optionChapters = options.GetSafeOption<INMTranscoderOptionChapters>("NMT.Option.Chapters..{C6394028-4D19-4B1B-9CBA-46DFA0923CEE}");
                    if (optionChapters != null)
                    {
                        chapters.AddRange(optionChapters.GetChapters());
                        Marshal.ReleaseComObject(optionChapters);
                    }
                    Marshal.ReleaseComObject(options);
                }
            }
            catch (Exception)
            {

            }

            if (deep)
            {
                // Children are visited in index order and their chapters are appended after this
                // item's, so the result is depth-first: parent, then child 0's subtree, then child
                // 1's.
                for (int count = configurator.GetChildItemCount(), i = 0; i < count; i++)
                {
                    string id = configurator.GetChildItemId(i);
                    INMTranscoderItemConfigurator childConfigurator = configurator.GetChildItemConfigurator(id);
                    if (childConfigurator != null)
                    {
                        chapters.AddRange(GetChapters(childConfigurator, deep));
                        Marshal.ReleaseComObject(childConfigurator);
                    }
                }
            }

            return chapters;
        }

        public static IEnumerable<Chapter> GetChapters(this INMTranscoderOptionChapters optionChapters)
        {
            List<Chapter> chapters = new List<Chapter>();

            // ChapterCount is read again on every pass, and the chapters come out in index order.
            for (int i = 0; i < optionChapters.ChapterCount; i++)
            {
                string name;
                string language;
                long start = 0, end = 0;

                optionChapters.GetChapterByIndex(i, out name, out language, out start, out end);
                chapters.Add(new Chapter(name, language, start, end));
            }

            return chapters;
        }

        public static void SetChapters(this INMTranscoderOptionChapters optionChapters, IEnumerable<Chapter> chapters)
        {
            // Clearing first makes this a replace, not a merge: passing an empty sequence leaves
            // the option with no chapters.
            optionChapters.RemoveAllChapters();

            foreach (Chapter chap in chapters)
            {
                optionChapters.AddChapter(chap.Name, chap.Language, chap.Start, chap.End);
            }
        }
    }
}
