/*
 * Fetches the video and general property containers of a transcoder profile. Each fetch is tried
 * on its own, and a failure substitutes PttFakeProfilePropertyContainer, so both properties are
 * always non-null. A missing container then shows up as all properties unsupported, not as an
 * exception.
 */
namespace Ellemex.Recode.Encoding.PTT
{
    using System;

    using NMTTranscoderLib;

    public class PttProfilePropertyWrapper
    {
        /// <summary>
        /// index selects which video stream container is requested; the general container does not
        /// depend on it.
        /// </summary>
        public PttProfilePropertyWrapper(INMTranscoderProfileGeneric profile, int index = 0)
        {
            try
            {
                this.VideoPropertyContainer = profile.get_VideoPropertyContainer(index);
            }
            catch (Exception)
            {
                this.VideoPropertyContainer = new PttFakeProfilePropertyContainer();
            }

            try
            {
                this.GeneralPropertyContainer = profile.PropertyContainer;
            }
            catch (Exception)
            {
                this.GeneralPropertyContainer = new PttFakeProfilePropertyContainer();
            }
        }

        public INMProfilePropertyContainer VideoPropertyContainer { get; private set; }

        public INMProfilePropertyContainer GeneralPropertyContainer { get; private set; }
    }
}
