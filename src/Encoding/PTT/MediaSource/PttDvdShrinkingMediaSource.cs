using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using Ellemex.License;
using Ellemex.Framework.SmmBasics;
using Ellemex.Framework.SmmContracts;
using Ellemex.Nfx.Diagnostics;
using Ellemex.Recode.CommonContracts;
using Ellemex.Recode.CommonContracts.Encoding;
using Ellemex.Recode.CommonContracts.EventArguments;
using Ellemex.Recode.UXFramework;
using Ellemex.Recode.UXFramework.Dialogs;
using EllemexRecode.Resources;
using NMTTranscoderLib;

namespace Ellemex.Recode.Encoding.PTT.MediaSource
{
	/// <summary>
	/// Overrides event changed. Updates target information of source media item when its event is raised.
	/// </summary>
	public class PttDvdShrinkingMediaSource : PttDvdMediaSource, INMTCallbackVideoDvdItemChange
	{
		#region Constructor

		public PttDvdShrinkingMediaSource(NMTVideoDvd videoDvd, INMTranscoder transcoder, INMTranscoderItemConfigurator config, string sourcePath)
			: base(videoDvd, transcoder, config, sourcePath)
		{
			var opts = Transcoder.GetTranscoderOptions();
			if(null != opts)
			{
				var r = opts.GetOption("NMT.Option.CallbackRegistry..{14D14527-AE75-4DC2-ABC0-08B0FAC0DED7}") as INMTranscoderOptionCallbackRegistry;
				if(null != r)
				{
					_callbackId = r.Register(this);
					System.Runtime.InteropServices.Marshal.ReleaseComObject(r);
				}
				System.Runtime.InteropServices.Marshal.ReleaseComObject(opts);
			}

			// fill dictionary
			lock (_updateItemLocker)
			{
				_itemDict[UniqueId] = this;
				foreach (var item in this.Descendants().ToList())
				{
					var dvdItem = item as PttDvdItem;
					if (null != dvdItem)
					{
						_itemDict[item.UniqueId] = item as PttDvdItem;
					}
				}
			}

			_runUpdateItemThread = true;
			_updateItemThread = new Thread(UpdateItemThread);
			_updateItemThread.Start();

			// Enable events now that initialization is finished
			EnableSendChangeEvents = true;
		}

		public override void SetEncoderProfile(IEncoderContainer encoderContainer)
		{
			if (null != encoderContainer && null != encoderContainer.Default)
			{
				var ettEncoder = encoderContainer.Default as PttEncoder;
				if (null != ettEncoder)
				{
					Helper.OptionsHelper.SetGenericProfile(Transcoder.GetTranscoderOptions(), ettEncoder.Profile);
				}
			}	
		}

		#endregion

		#region Overrides

		public override void UpdateEstimatedSize()
		{
			UpdateTargetDuration();
		}
		

		#endregion

		#region Structs

		// Use this class to enable sending of changed events in a certain scope
		// E. g. while updating the media source information use UpdateNotificationHelper and then send the changed event after source is updated
		public class EnableSendChangeEventsHelper : IDisposable
		{
			public EnableSendChangeEventsHelper(PttDvdShrinkingMediaSource mediaSource, bool enable)
			{
				_mediaSource = mediaSource;
				_previousState = mediaSource.EnableSendChangeEvents;

				_mediaSource.EnableSendChangeEvents = enable;
			}

			public void Dispose()
			{
				_mediaSource.EnableSendChangeEvents = _previousState;
			}

			private PttDvdShrinkingMediaSource _mediaSource;
			private bool _previousState;

		}

		#endregion

		#region Properties

		public bool EnableSendChangeEvents
		{
			get;
			set;
		}

		#endregion

		#region Delegates

		public delegate void OnItemChangedEvent(PttDvdItem item);

		public event OnItemChangedEvent OnItemChanged = delegate { };

		#endregion


		#region Callback
		/// <summary>
		/// Thread procedure for updating videoDvd item from NMTThanscoder callbacks.
		/// </summary>
		void UpdateItemThread()
		{
			while (_runUpdateItemThread)
			{
				PttDvdItem item = null;

				lock (_updateItemLocker)
				{
					while (_updateItemQueue.Count == 0)
					{
						System.Threading.Monitor.Wait(_updateItemLocker);
					}

					item = _updateItemQueue.Dequeue();
				}

				// Exit
				if (item == null || !_runUpdateItemThread)
				{
					break;
				}
				else
				{
					item.Update(recursive: true);

					// Notify UI that an item changed target information
					if (EnableSendChangeEvents)
					{
						OnItemChanged(item);
					}
				}
			}
		}

		/// <summary>
		/// Slot for notification from videoDvd. Receives changed items and inserts them in queue for updating in thread UpdateItemThread.
		/// </summary>
		/// <param name="bstrItemId">The BSTR item identifier.</param>
		public void OnVideoDvdItemChange(string bstrItemId)
		{
			lock (_updateItemLocker)
			{
				PttDvdItem item = null;
				if (_itemDict.TryGetValue(bstrItemId, out item))
				{
					if (item != null)
					{
						if (!_updateItemQueue.Contains(item))
						{
							_updateItemQueue.Enqueue(item);
						}

						// Signals monitor to recognize that queue contains element.
						Monitor.Pulse(_updateItemLocker);
					}
				}
			}
		}

		#endregion

		#region IDisposable Members

		protected override void Dispose(bool releaseManagedResources)
		{
			if (_isDisposed)
			{
				return;
			}

			if (releaseManagedResources)
			{
				if (_updateItemThread != null)
				{
					lock (_updateItemLocker)
					{
						// Signal Monitor to check this condition when item is null.
						_runUpdateItemThread = false;
						_updateItemQueue.Enqueue(null);
						Monitor.Pulse(_updateItemLocker);
					}

					_updateItemThread.Join();
				}

				if (null != Transcoder)
				{
					Helper.OptionsHelper.UnregisterFromCallbackRegistry(Transcoder.GetTranscoderOptions(), _callbackId);
				}
			}

			base.Dispose(releaseManagedResources);
		}

		private Thread _updateItemThread;
		private int _callbackId = -1;
		private bool _runUpdateItemThread;

		#endregion

		#region Fields

		private Dictionary<string, PttDvdItem> _itemDict = new Dictionary<string, PttDvdItem>();
		#endregion

		#region private variables

		private object _updateItemLocker = new object();
		private Queue<PttDvdItem> _updateItemQueue = new Queue<PttDvdItem>();

		#endregion
	}
}
