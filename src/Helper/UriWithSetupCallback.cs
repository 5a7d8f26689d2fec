/*
 * Extends Uri with two player callbacks, OnSetup and AfterSetup, each receiving the
 * NMPCAdvancedMediaPlaybackClass instance. The base constructor parses the URI string itself.
 */
using System;

namespace Ellemex.Recode.Helper
{
    using NMPlaybackComponentLib;

    class UriWithSetupCallback : Uri
    {
        public OnPlayerSetup OnSetup { get; private set; }
        public OnPlayerSetup AfterSetup { get; private set; }

        public UriWithSetupCallback(string uriString, OnPlayerSetup onPlayerSetup, OnPlayerSetup afterPlayerSetup): base(uriString)
        {
            this.OnSetup = onPlayerSetup;
            this.AfterSetup = afterPlayerSetup;
        }

        public delegate void OnPlayerSetup(NMPCAdvancedMediaPlaybackClass mediaPlayback);
    }
}
