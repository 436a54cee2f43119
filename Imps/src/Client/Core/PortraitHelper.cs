/*
 * Supplies portrait images for the user and their contacts, downloads changed ones in the
 * background, and uploads the user's own. GetPortrait answers at once from the locally saved image
 * or a gender default. When the saved CRC hash differs from the one in the personal info, it also
 * enqueues a download. AddDownloadQueue starts a single thread-pool worker through BeginDownload,
 * which drains the shared PortraitQueue and sets each fetched image on its personal info.
 * Uploading runs on another pool thread; it stores the CRC the server returns and then enqueues
 * the user's own info so the new image is downloaded back.
 */
using System;
using System.Threading;
using System.Net;
using System.IO;
using System.Drawing;

using Imps.Common;
using Imps.Client.Utils;
using Imps.Client.Resource;
using Imps.Client.Base;

namespace Imps.Client.Core
{
	public class PortraitHelper
	{
		PortraitQueue _queue;
		User _owner;
		
		/// <summary>
		/// Set from BeginDownload until the worker's outer finally block. While it is set, further
		/// BeginDownload calls return without starting another worker.
		/// </summary>
		bool _isDownloading = false;
		
		#region PortraitHelper
		public PortraitHelper(User owner)
		{
			this._queue = new PortraitQueue();
			_owner = owner;
		}

		/// <summary>
		/// A null, empty or "0" CRC means the person has no portrait, so GetPortrait neither loads
		/// nor downloads one.
		/// </summary>
		internal static bool IsCrcEmpty(string crc)
		{
			return string.IsNullOrEmpty(crc) || string.Equals(crc, "0");
		}
		#endregion

		#region Download Portrait
		public void StopDownload()
		{
			try
			{
				lock(this._queue.SyncObj)
				{
					_queue.Clear();
				}
			}
			catch{}
		}

		/// <summary>
		/// Returns without doing any work when there is no SSI credential, when a worker is already
		/// running, or when the queue is empty.
		/// </summary>
		public void BeginDownload()
		{
			if( string.IsNullOrEmpty(this._owner.SsiCredential)
				|| _isDownloading 
				|| _queue.Count == 0) return;

			this._isDownloading = true;
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.downloadPortrait), 0);
		}

		private void downloadPortrait(object data)
		{
			try
			{
				if(string.IsNullOrEmpty(Thread.CurrentThread.Name))
				{
					Thread.CurrentThread.Name = "Imps.Client.Pc.DownloadPortrait";
				}

				Image newPortrait = null;
				while(true)
				{
					PortraitQueueItem item;
					lock(this._queue.SyncObj)
					{
						item = this._queue.Dequeue();
						if(item == null)
						{
							return;
						}
					}

					// If the credential is lost mid-run, all pending items are dropped, because
					// every request carries the credential in its URL.
					if(string.IsNullOrEmpty(this._owner.SsiCredential))
					{
						_queue.Clear();
						return;
					}

					HttpWebRequest request = null;
					HttpWebResponse response = null;

					string url = string.Empty;
					try
					{
						url = string.Format("{0}?Uri={1}&Size={2}&c={3}", 
							this._owner.Configuration.SystemSetting.PortraitSetting.UriDownloadPortrait,
							item.Uri.Raw, 
							96,
							this._owner.SsicUrlEncoded);

						request = ConnectionFactory.CreateHttpWebRequest(url, _owner, false, false);

						request.Accept = "image/pjpeg;image/jpeg;image/bmp;image/x-windows-bmp;image/png;image/gif";
						request.ContentLength = 0;

						newPortrait = null;

						using(response = (HttpWebResponse)request.GetResponse())
						{
							// A non-OK status leaves newPortrait null, so the item is dropped
							// without changing the personal info.
							if(response.StatusCode == HttpStatusCode.OK)
							{
								// The image keeps reading from its stream, so the body is copied into
								// a memory stream that stays open with the image.
								MemoryStream buffer = new MemoryStream();
								using(Stream body = response.GetResponseStream())
								{
									body.CopyTo(buffer);
								}
								buffer.Position = 0;
								newPortrait = Image.FromStream(buffer);
							}	
							response.Close();
						}

						if(newPortrait != null)
						{
							item.PersonalInfo.SetPortrait(newPortrait, item.PersonalInfo.PortraitCrc);

							//如果保存本人信息，才保存头像
							if(this._owner.Configuration.UserSetting.SaveMyInfo)
							{
								// The image is saved with the hash of the CRC string, and
								// GetPortrait compares that same hash to decide whether a download
								// is needed.
								this._owner.PersistentManager.SavePortrait(item.Uri, newPortrait, item.PersonalInfo.PortraitCrc.GetHashCode());
							}
						}
					}
					catch(System.Net.WebException webEx)
					{
						HttpWebResponse webResponse = webEx.Response as HttpWebResponse;
						// A 404 is logged as a missing portrait along with its uri and CRC. Other
						// web errors are logged at level 10 and any other exception at level 20,
						// and the loop moves on to the next item in every case.
						if(webResponse != null && webResponse.StatusCode == HttpStatusCode.NotFound)
						{
							ClientLogger.WriteBizOperation("下载头像",
								string.Format("不存在,uri={0},crc={1}", item.Uri.Raw, item.PersonalInfo.PortraitCrc));
						}
						else
						{
							ClientLogger.WriteBizOperation("下载头像", webEx.ToString(), 10);
						}
						if(webResponse != null) webResponse.Close();
					}
					catch(Exception ex)
					{
						ClientLogger.WriteBizOperation("下载头像", ex.ToString(), 20);
					}
					finally
					{
						if(response != null)
						{
							response.Close();
						}
						else if(request != null)
						{
							request.Abort();
						}
					}
				} //end while
			}
			finally
			{
				this._isDownloading = false;
			}
		}

		//claim that the only place to get portraits
		internal Image GetPortrait(PersonalInfoBase personalInfo)
		{
			return GetPortrait(personalInfo, DownloadPortraitPriority.Normal);
		}

		internal Image GetPortrait(PersonalInfoBase personalInfo, DownloadPortraitPriority priority)
		{
			if(personalInfo == null) return null;
			
			Image oldPortrait = null;
			try
			{
				IicUri owner;

				// Mobile buddies and contacts whose Provision is 0 get the mobile placeholder, and
				// Galrotro contacts get their own image. None of these touch the saved portraits
				// or the queue.
				if (personalInfo is ContactInfo)
				{
					ContactInfo ci = personalInfo as ContactInfo;
					if (ci.Owner.Type == ContactType.MobileBuddy)
					{
						return ImpsPortrait.GetMobilePortrait(96, 96);
					}
					if (ci.Provision == 0)
					{
						return ImpsPortrait.GetMobilePortrait(96, 96);
					}
					if (ci.Owner.Type == ContactType.Galrotro)
					{
						return ImpsPortrait.GetGalrotroPortrait(96, 96);
					}
					owner = ci.Owner.Uri;
				}
				else
				{
					// Any other PersonalInfoBase fails this cast, and the catch below then yields
					// the default portrait.
					owner = ((UserInfo)personalInfo).Owner.Uri;
				}

				if (!IsCrcEmpty(personalInfo.PortraitCrc))
				{
					int crc;
					// For example, if the stored hash is X but PortraitCrc now hashes to Y, the
					// old image is still returned while the new one is queued.
					oldPortrait = this._owner.PersistentManager.LoadPortrait(owner, out crc);
					if (crc != personalInfo.PortraitCrc.GetHashCode())
					{
						AddDownloadQueue(personalInfo, (int)priority);
					}
				}

			}
			catch
			{
				oldPortrait = null;
			}

			// Covers an empty CRC, a null load result and any exception above, choosing the
			// default image by gender.
			if(oldPortrait == null)
			{
				oldPortrait = GetDefaultPortrait(personalInfo.InnerGender);
			}
			return oldPortrait;
		}

		private static Image GetDefaultPortrait(Gender gender)
		{
			switch(gender)
			{
				case Gender.Male:
					return ImpsPortrait.GetBoyPortrait(96, 96);
				case Gender.Female:
					return ImpsPortrait.GetGirlPortrait(96, 96);
				default:
					return ImpsPortrait.GetDefaultPortrait(96, 96);
			}
		}

		private void AddDownloadQueue(PersonalInfoBase personalInfo, int priority)
		{
			lock(this._queue.SyncObj)
			{
				this._queue.Enqueue(personalInfo, priority);
				this.BeginDownload();
			}
		}
		#endregion

		#region Async

		public void AsyncGetPortrait(PersonalInfoBase personalInfo, DownloadPortraitPriority priority)
		{
			if(personalInfo == null) return;

			Image portrait = GetPortrait(personalInfo, priority);
			string crc = personalInfo.PortraitCrc;
			string localCrc = personalInfo.LocalPortraitCrc;
			// Sets the portrait when the current CRC differs from the local one, or when both are
			// "0", in which case GetPortrait has returned a default image. The lookup itself runs
			// synchronously here; only the download is deferred.
			if(localCrc != crc || (localCrc == "0" && crc == "0"))
				personalInfo.SetPortrait(portrait, crc);
		}
		#endregion

		#region Upload Portrait
		public void AsyncUploadPortrait(Image newPortrait, AsyncBizOperation op)
		{
			UploadPortraitObject uploadObj = new UploadPortraitObject(newPortrait, op);
			ThreadPool.QueueUserWorkItem(new WaitCallback(this.uploadPortrait), uploadObj);
		}

		private void uploadPortrait(object obj)
		{
			if(string.IsNullOrEmpty(Thread.CurrentThread.Name))
			{
				Thread.CurrentThread.Name = "Imps.Client.Pc.UploadPortrait";
			}

			UploadPortraitObject uploadObj	= (UploadPortraitObject)obj;
			Image newPortrait				= uploadObj.Portrait;
			AsyncBizOperation op			= uploadObj.AsyncBizOperation;
			if(newPortrait == null)
			{
				return;
			}
			//提高图片质量并转换成流
			System.IO.MemoryStream stream = new System.IO.MemoryStream();
			// An empty stream ends the upload without raising any error.
			Imps.Utils.ImageHelper.TryGetHighQualifiedJpegStream(stream, newPortrait, 96);
			if(stream.Length == 0)
			{
				return;
			}

			//检查文件大小是否超过 200k
			if(stream.Length > 204800)
			{
				// 204800 bytes is 200 × 1024, so a 204801-byte JPEG is rejected with the too-big
				// message and never sent.
				_owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Portrait.MsgTooBig, 111), op);
				stream.Dispose();
				return;
			}

			try
			{
			HttpWebRequest request = ConnectionFactory.CreateHttpWebRequest(
				this._owner.Configuration.SystemSetting.PortraitSetting.UriUploadPortrait, _owner, true, true);
			request.ContentType = "image/jpeg";
			// Writing the body happens inside the try, so a failure here is reported as an error.
			using(Stream writer = request.GetRequestStream())
			{
				// GetBuffer exposes the whole internal array, which can be longer than the data,
				// so only Length bytes are written.
				byte[] bytes = stream.GetBuffer();
				writer.Write(bytes, 0, (int)stream.Length);
			}
			stream.Dispose();
			
				using(HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					StreamReader reader;
					string crc;
					using(Stream respreader = response.GetResponseStream())
					{
						reader = new StreamReader(respreader);
						crc = reader.ReadToEnd();
						reader.Close();
					}
					// The response body is taken as the new CRC of the user's portrait.
					this._owner.PersonalInfo.PortraitCrc = crc;
					response.Close();
				}

				// Queues the user's own info, now carrying the new CRC, at priority 100, so the
				// image is downloaded back and its saved copy matches the new hash.
				AddDownloadQueue(this._owner.PersonalInfo, 100);
			}		
			catch (WebException webEx)
			{
				ClientLogger.WriteGeneral("上载头像", webEx.ToString(), 20);
				string message = null;
				
				HttpWebResponse webResponse = webEx.Response as HttpWebResponse;
				if(webResponse != null)
				{
					// 400 and 415 map to the invalid-portrait message and 401 to the
					// expired-credential message. Any other status, or no response at all, falls
					// back to the generic upload failure.
					switch((int)webResponse.StatusCode)
					{
						case 400://bad req
						case 415://上载不支持的图片格式
							message = StringTable.Portrait.UploadIvalidPortrait;
							break;
						case 401://ssic错误
							message = StringTable.User.SsiCredentialExpired;
							break;
					}
					webResponse.Close();
				}
	
				if(string.IsNullOrEmpty(message))
				{
					message = StringTable.Portrait.UploadFailed;
				}
				_owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(message), op);
			}
			catch (Exception ex)
			{
				_owner.FireImpsErrorInUiThread(new ImpsErrorEventArgs(StringTable.Portrait.UploadFailed), op);
				ClientLogger.WriteGeneral("上载头像", ex.ToString(), 20);
			}
		}
		#endregion
	}

	/// <summary>
	/// Bundles the image and its operation into the single state object that
	/// ThreadPool.QueueUserWorkItem hands to uploadPortrait.
	/// </summary>
	internal class UploadPortraitObject
	{
		private Image _portrait;
		private AsyncBizOperation _op;

		public UploadPortraitObject(Image portrait, AsyncBizOperation op)
		{
			this._portrait	= portrait;
			this._op		= op;
		}

		public Image Portrait
		{
			get { return _portrait; }
			set { _portrait = value;}
		}

		public AsyncBizOperation AsyncBizOperation
		{
			get { return _op; }
			set { _op = value; }
		}
	}
}
