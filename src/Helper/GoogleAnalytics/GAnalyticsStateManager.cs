/*
 * Process-wide singleton holding a disc-structure flag and four separate lists of file paths, for
 * local, online, audio and drag-and-drop files. Each list is a ListItemManager that callers fill,
 * query and clear independently.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows;
using Ellemex.Recode.Helper.PropertyHelper;

namespace Ellemex.Recode.Helper.GoogleAnalytics
{
    public sealed class GAnalyticsStateManager
    {
        private static GAnalyticsStateManager _instance = new GAnalyticsStateManager();

        private GAnalyticsStateManager()
        {
        }

        public static GAnalyticsStateManager Instance
        {
            get
            {
                return GAnalyticsStateManager._instance;
            }
        }

        public bool IsFromDiscStruct;

        public ListItemManager ListManagerForLocalFile = new ListItemManager();

        public ListItemManager ListManagerForOnlineFile = new ListItemManager();

        public ListItemManager ListManagerForAudioFile = new ListItemManager();

        public ListItemManager ListManagerForDragDropFile = new ListItemManager();
    }

    public class ListItemManager
    {
        /// <summary>
        /// A plain list, so the same path can be added twice. RemoveFilePath removes only the first
        /// match, and ContainsFilePath compares paths case-sensitively.
        /// </summary>
        private List<String> _listFilePath = new List<string>();

        public void AddFilePath(string filePath)
        {
            _listFilePath.Add(filePath);
        }

        public void RemoveFilePath(string filePath)
        {
            _listFilePath.Remove(filePath);
        }

        public bool ContainsFilePath(string filePath)
        {
            return _listFilePath.Contains(filePath);
        }

        public void ClearAll()
        {
            _listFilePath.Clear();
        }
    }
}
