/*
 * Batches outgoing items per URL and posts each batch as JSON at a fixed interval. Enqueue appends
 * an item and its callback to the URL's batch and returns that batch's request id. Flush, given
 * the current time, posts every non-empty batch through an AdSession and records which callbacks
 * and id belong to that session. Sending is the session's completion handler: it parses the reply
 * into SendingResponse and passes it, or null on failure, to those callbacks. Ids come from one
 * counter shared by all URLs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using LitJson;

namespace TalneVel.Utils
{
	public class SendQueue<T>
	{
        private ulong _queueId = 0;
        private float _sendInterval = 10f;
        private Dictionary<string,PostData> _arrPostData = new Dictionary<string,PostData> ();
        private Dictionary<string,List<SendResponseCallback<T>>> _arrSendComplete = new Dictionary<string, List<SendResponseCallback<T>>> ();
        /// <summary>
        /// Links each started session to the id and combined callback of the batch it carries,
        /// until Sending removes the entry.
        /// </summary>
        private Dictionary<AdSession,PendingRequest> _requestSendCompleteMapping = new Dictionary<AdSession,PendingRequest> ();
        private float _lastSending = 0f;

        internal SendQueue(float sendInterval) {
			_sendInterval = sendInterval;
        }

		/// <summary>
		/// Returns the URL's callbacks as an array, or null if none are registered. With remove
		/// set, the list is dropped, so later enqueues start a fresh one.
		/// </summary>
		private SendResponseCallback<T>[] Removecallback(string url,bool remove) {
			if (_arrSendComplete.ContainsKey (url)) {

				List<SendResponseCallback<T>> list = _arrSendComplete[url];
				if(remove)
				{
					_arrSendComplete.Remove(url);
				}
				
				return list.ToArray();
			}
			return null;
		}

		internal ulong Enqueue(object data, string url, SendResponseCallback<T> callback) {

			if (!_arrPostData.ContainsKey (url)) {
                _arrPostData[url] = new PostData(new JsonData(new ArrayList()), _queueId, true);
			}
			_arrPostData [url].jsonData.data.Add (data);

			if (!_arrSendComplete.ContainsKey (url)) {
				_arrSendComplete[url] = new List<SendResponseCallback<T>>();
			}

			// Callbacks are deduplicated per URL by delegate equality, so one callback passed with
			// many items runs once per batch.
			if (!_arrSendComplete [url].Contains (callback)) {
				_arrSendComplete[url].Add(callback);
			}

			// A batch takes a new id only on its first item after creation or after a flush.
			// Example: first items to URLs A and B get ids 0 and 1. More items to A still return
			// 0. After a flush, the next A item gets 2.
			if (_arrPostData [url].increment) {
				_arrPostData[url].increment = false;
                _arrPostData[url].requestId = _queueId++;
			}
			
			return _arrPostData[url].requestId;
		}

		internal void Flush(float time) {

			if (needSending (time)) {
				_lastSending = time;
				
                foreach (KeyValuePair<string,PostData> entry in _arrPostData)
				{	
					if(entry.Value.jsonData.data.Count > 0) {

                        string jsonString = JsonMapper.ToJson(entry.Value.jsonData);

						NameValueCollection requestParameters = new NameValueCollection ();

						// The batch is sent as two form fields, holding the pending login id and
						// the JSON text, under names taken from StringTable.
						requestParameters[StringTable.Get(-660584171)] = AdManager.GetPendingLoginId();
						requestParameters[StringTable.Get(-660581876)] = jsonString;

						SendResponseCallback<T>[] complete = Removecallback(entry.Key,true);

						// All callbacks for this URL are combined into one multicast delegate,
						// which is invoked once with the shared response.
						SendResponseCallback<T> post = null;
						foreach (SendResponseCallback<T> c in complete) 
						{
							post += c;
						}
						
						AdSession session = AdSession.Create(entry.Key, AdSession.RequestMethod.POST, new AdRequestCallback(Sending), requestParameters, null);
						session.Start();
						_requestSendCompleteMapping[session] = new PendingRequest(entry.Value.requestId,post);

						// Clearing the list and setting increment ends the batch. The entry itself
						// stays in the dictionary, and empty entries are skipped on later flushes.
						entry.Value.jsonData.data.Clear();
						entry.Value.increment = true;
					}
				}
			}
		}

		/// <summary>
		/// _lastSending starts at 0. With a 10 second interval, Flush(4) sends nothing, Flush(10)
		/// sends, and the next send needs a time of 20 or later.
		/// </summary>
		private bool needSending(float time) {
			return time - _lastSending >= _sendInterval;
		}
		
        private void Sending(AdSession web)
	    {
			HttpResponse response = web.GetResponse();
		    
			// Success needs a session that has not failed, a response and HTTP 200. Anything else
			// reports null to the batch's callbacks.
			if (!web.HasFailed() && 
			    response != null && 
			    response.StatusCode() == 200) 
			{
				string responseString = string.Empty;
				SendingResponse sendResponse = null;
				try 
				{
					responseString = ResponseReader.DecodeText(response.Body());
					sendResponse = JsonMapper.ToObject<SendingResponse>(responseString);
					PendingRequest pendingRequest = _requestSendCompleteMapping[web];
					if (pendingRequest != null) {
						pendingRequest.Callback(sendResponse, pendingRequest.RequestId);
					}
					_requestSendCompleteMapping.Remove(web);
				}
				catch(Exception e) 
				{
					// A response that does not decode is answered as a failed one; callbacks that
					// were already called are not called again.
					Logger.LogError(e.Message+"\n Response: "+responseString);
					PendingRequest pendingRequest;
					if (_requestSendCompleteMapping.TryGetValue(web, out pendingRequest)) {
						_requestSendCompleteMapping.Remove(web);
						if (sendResponse == null && pendingRequest != null) {
							pendingRequest.Callback(null, pendingRequest.RequestId);
						}
					}
				}
			}
	        else 
	        {
				PendingRequest pendingRequest = _requestSendCompleteMapping[web];
				if (pendingRequest != null) {
					pendingRequest.Callback(null, pendingRequest.RequestId);
				}
				_requestSendCompleteMapping.Remove(web);
			}
	    }

		private sealed class PendingRequest {
			public ulong RequestId;
			public SendResponseCallback<T> Callback;
			public PendingRequest(ulong requestId, SendResponseCallback<T> callback) {
				RequestId = requestId;
				Callback = callback;
			}
		}

		private class JsonData {
			public ArrayList data;
	        public JsonData(ArrayList data)
	        {
		        this.data = data;
	        }
	    }
		
	    private class PostData {
			public JsonData jsonData { get; set; }

			public ulong requestId { get; set; }

			public bool increment { get; set; }
			
	        public PostData(JsonData jsonData, ulong requestId, bool increment)
	        {
		        this.jsonData = jsonData;
				this.requestId = requestId;
				this.increment = increment;
	        }
	    }

		/// <summary>
		/// Filled by JsonMapper from the reply. Fields absent from the reply keep these defaults.
		/// </summary>
		internal class SendingResponse {
			public string errorMessage = string.Empty;
			public int errorCode = -1;
			public T[] data = null;
		}
	}
}
