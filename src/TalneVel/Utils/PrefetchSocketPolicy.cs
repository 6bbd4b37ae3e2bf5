/*
 * Fetches a socket policy once per host before web-player socket use, with a retry loop and a
 * global lock. SetPrefetch does its work under one monitor, so Lock and UnLock gate it from any
 * thread. Hosts whose fetch succeeded are remembered in addressPolicies.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using UnityEngine;

namespace TalneVel.Utils
{
	public static class PrefetchSocketPolicy
	{
		internal enum PrefetchResult {
			DONE,
			FAIL,
			LOCKED
		}

		private static object _object = new object ();
		private static List <string> addressPolicies = new List <string> ();
		private static bool _locked = false;
		
		public static void Lock()
		{
			lock(_object)
			{
				_locked = true;
			}
		}
		
		public static void UnLock()
		{
			lock(_object)
			{
				_locked = false;
			}
		}
		
		static PrefetchResult SetPrefetch(string address)
		{
			lock (_object) 
			{
				if(_locked)
				{
					return PrefetchResult.LOCKED;
				}

				// Outside the two web players no policy is fetched, and the call reports success
				// at once.
				if (Application.platform != RuntimePlatform.OSXWebPlayer && 
				    Application.platform != RuntimePlatform.WindowsWebPlayer) 
				{
					return PrefetchResult.DONE;
				}

				Uri destination = new Uri (address);

				if(!addressPolicies.Contains(destination.Host))
				{
					// Asks for the policy from the host's first DNS address on
					// AdConfig.SocketPolicyPort. Only successes are cached, so a failed host is
					// tried again on the next call.
					IPEndPoint endPoint = new IPEndPoint(Dns.GetHostEntry(destination.Host).AddressList[0], AdConfig.SocketPolicyPort);
					
					if(Security.PrefetchSocketPolicy(endPoint.Address.ToString(), AdConfig.SocketPolicyPort))
					{
						addressPolicies.Add(destination.Host);
					}
					else
					{
						return PrefetchResult.FAIL;
					}
				}
			}

			return PrefetchResult.DONE;
		}

		internal static PrefetchResult CheckHostPolicyWithRetry(string address, int retry) 
		{
			PrefetchResult status = PrefetchResult.FAIL;
			int currentRetryTimes = 0;
			while ((status = SetPrefetch (address)) != PrefetchResult.DONE) 
			{	
				// A LOCKED result never uses up a retry, so the loop keeps waiting while locked.
				// With retry set to 2, the third FAIL ends it.
				if(status != PrefetchResult.LOCKED)
				{
					currentRetryTimes ++;
				}
				if(currentRetryTimes > retry) 
				{
					break;
				}
				//wait in background thread
				Thread.Sleep(100);
			}
			return status;
		}
	}
}
