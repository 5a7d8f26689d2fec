/*
 * Hands back a generic media source from the factory. If that source also implements the
 * file-source interface, it first gets the given stream and the URI's local path.
 */
using System;
using System.Runtime.InteropServices.ComTypes;
using NMPlaybackComponentLib;

namespace Ellemex.Recode.Helper
{
    internal static class MediaSourceFactoryExtensions
    {
        public static INMPCMediaSource CreateMediaSource(this INMPCMediaSourceFactory factory, Uri uri, IStream stream)
        {
            if (factory == null)
            {
                throw new ArgumentNullException("factory");
            }

            var mediaSource = factory.CreateGenericMediaSource();

            // Only a source that implements INMPCGenericFileSource gets the stream and path. Any
            // other kind is returned as created, and in that case the URI is never looked at.
            var fileSource = mediaSource as INMPCGenericFileSource;
            if (fileSource != null)
            {
                fileSource.SetFileStream(stream);
                if (uri == null)
                {
                    throw new ArgumentNullException("uri");
                }
                fileSource.SetFileUri(uri.LocalPath);
            }

            return mediaSource;
        }
    }
}
