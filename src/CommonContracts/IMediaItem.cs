// A media item that can be edited before encoding: trimmed, cropped and rotated (Duration in milliseconds).
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Ellemex.Recode.CommonContracts
{
    public interface IMediaItem : IItem, INotifyPropertyChanged, IDisposable
    {
        IEnumerable<IItem> Children { get; }

        long Duration { get; }

        TrimRange Trim { get; set; }

        CropRect Crop { get; set; }

        CropMode CropMode { get; set; }

        CropAspectRatio CropAspect { get; set; }

        int Rotate { get; set; }

        CropRect GetAutoDetectedCrop();
    }
}
