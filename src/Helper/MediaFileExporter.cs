/*
 * Adds a folder to the shared indexed-folder settings by turning the path into a MediaPath,
 * mapping it to an object id through PathMapper and passing that id to AddFolder. Any exception
 * gives false.
 */
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmContracts;

namespace Ellemex.Recode.Helper
{
    internal static class MediaFileExporter
    {
        public static bool AddFolderToIndex(string path)
        {
            try
            {
                ISharedIndexedFolderSettings folderSettings = SmmHelper.GetInstance().SharedIndexedFolderSettings;
                IMediaPath mediaPath = new MediaPath(path, true);
                IMediaObjectId folderId = SmmHelper.GetInstance().PathMapper.GetObjectId(mediaPath);
                folderSettings.AddFolder(folderId);
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }
    }
}
