/*
 * Builds a transcoder item whose name, unique id, duration and size are copied from the
 * configurator's item metadata dictionary, and stores the caller-supplied internal index alongside
 * them.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Ellemex.Recode.Encoding
{
  class PttBdItem : PttItem
  {
    private const string ID_META_DATA_NAME = "BdItem.MetaData.Name";
    private const string ID_META_DATA_ID = "BdItem.MetaData.Id";
    private const string ID_META_DATA_DURATION = "BdItem.MetaData.Duration";
    private const string ID_META_DATA_SIZE = "BdItem.MetaData.Size";

    public int InternalIndex { get; set; }

    public PttBdItem(NMTTranscoderLib.INMTranscoderItemConfigurator _configurator, PttItem parent, PttItem previous, int internalIndex) : base(_configurator, parent, previous)
    {
      this.InternalIndex = internalIndex;

      // If no metadata dictionary is returned, the four properties keep whatever values the base
      // constructor left them with.
      NMCoFoundationLib.INMCFConstStringVariantDictionary meta = PttConfigurator.GetItemMetaInformation();
      if (meta != null)
      {
        this.Name = (meta.GetValue(ID_META_DATA_NAME)).ToString();
        this.UniqueId = (meta.GetValue(ID_META_DATA_ID)).ToString();
        this.Duration = Convert.ToInt64(meta.GetValue(ID_META_DATA_DURATION));
        this.Size = Convert.ToInt64(meta.GetValue(ID_META_DATA_SIZE));

        // The dictionary is a COM object, so its runtime callable wrapper is released as soon as
        // the four values have been read from it.
        Marshal.ReleaseComObject(meta);
      }
    }
  }
}
