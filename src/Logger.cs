/*
 * Buffers log messages from any thread in a locked queue and writes them to the Unity console only
 * when Flush runs, on the thread that calls it. Write filters each message against
 * AdManager.Verbose at flush time. When Verbose is zero, nothing is written. Info is written when
 * its level is at or below the setting, warnings from setting 2 up, and errors whenever logging is
 * on.
 */
using System.Collections.Generic;
using UnityEngine;
using TalneVel;

internal sealed partial class Logger
{
	protected static Queue<LogMessage> pendingMessages = new Queue<LogMessage>();
	protected static object queueLock = new object();

	internal static void LogInfo(string text, AdManager.VerboseMode level)
	{
		Enqueue(new LogMessage(text, MessageKind.INFO, level));
	}

	internal static void LogWarning(string text)
	{
		Enqueue(new LogMessage(text, MessageKind.WARNING, AdManager.VerboseMode.VERBOSE_LEVEL_3));
	}

	internal static void LogError(string text)
	{
		Enqueue(new LogMessage(text, MessageKind.ERROR, AdManager.VerboseMode.VERBOSE_LEVEL_3));
	}

	internal static void Enqueue(LogMessage message)
	{
		lock (queueLock)
		{
			pendingMessages.Enqueue(message);
		}
	}

	internal static void Flush()
	{
		lock (queueLock)
		{
			while (pendingMessages.Count != 0)
			{
				// The lock is held for the whole drain, so Enqueue calls from other threads wait
				// until the flush ends.
				Write(pendingMessages.Dequeue());
			}
		}
	}

	protected static void Write(LogMessage message)
	{
		AdManager.VerboseMode verbose = AdManager.Verbose;
		if (verbose != 0)
		{
			if (message.kind == MessageKind.INFO && (int)message.level <= (int)verbose)
			{
				Debug.Log(StringTable.Get(-660581859) + message.text);
			}
			else if (message.kind == MessageKind.WARNING && (int)verbose >= 2)
			{
				Debug.LogWarning(StringTable.Get(-660581859) + message.text);
			}
			else if (message.kind == MessageKind.ERROR)
			{
				Debug.LogError(StringTable.Get(-660581859) + message.text);
			}
		}
	}

	public enum MessageKind
	{
		INFO,
		WARNING,
		ERROR
	}

	public sealed class LogMessage
	{
		public MessageKind kind;
		public AdManager.VerboseMode level;
		public string text;

		public LogMessage(string text, MessageKind kind = MessageKind.INFO, AdManager.VerboseMode level = AdManager.VerboseMode.VERBOSE_LEVEL_3)
		{
			this.level = level;
			this.text = text;
			this.kind = kind;
		}
	}
}
