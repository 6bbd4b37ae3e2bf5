/*
 * Keeps a separate first-in, first-out queue for each ulong key, with each item pairing a payload
 * with a try count. A key's queue is created by its first Enqueue and dropped as soon as Dequeue
 * empties it, so GetKeyCount counts only keys that hold items. Dequeue returns null for an unknown
 * key.
 */
using System.Collections.Generic;

internal sealed class KeyedQueue
{
	private Dictionary<ulong, Queue<QueueItem>> queues = new Dictionary<ulong, Queue<QueueItem>>();

	internal KeyedQueue()
	{
	}

	internal void Enqueue(ulong key, object payload, int tryCount)
	{
		if (!queues.ContainsKey(key))
		{
			queues[key] = new Queue<QueueItem>();
		}
		queues[key].Enqueue(new QueueItem(payload, tryCount));
	}

	internal QueueItem Dequeue(ulong key)
	{
		if (queues.ContainsKey(key) && queues[key].Count > 0)
		{
			QueueItem item = queues[key].Dequeue();
			if (queues[key].Count == 0)
			{
				queues.Remove(key);
			}
			return item;
		}
		return null;
	}

	internal int GetKeyCount()
	{
		return queues.Count;
	}

	internal int GetCount(ulong key)
	{
		if (queues.ContainsKey(key))
		{
			return queues[key].Count;
		}
		return 0;
	}

	internal void ClearAll()
	{
		queues.Clear();
	}

	internal void RemoveKey(ulong key)
	{
		if (queues.ContainsKey(key))
		{
			queues.Remove(key);
		}
	}

	internal sealed class QueueItem
	{
		internal object payload;
		internal int tryCount;

		internal QueueItem(object payload, int tryCount)
		{
			this.payload = payload;
			this.tryCount = tryCount;
		}
	}
}
