using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

// The module's start-up support: the stage states, the load exceptions, the unload handlers and
// the start's own storage.
namespace talraNia.Video.FFMPEG.CrtImplementationDetails
{
	internal class Progress
	{
		internal enum State
		{
			None
		}
	}

	internal class ModuleLoadException : Exception
	{
		internal ModuleLoadException(string message) : base(message)
		{
		}

		internal ModuleLoadException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	/// <summary>
	/// Thrown when the cleanup after a failed load fails too: InnerException is the first cause
	/// and NestedException the second.
	/// </summary>
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		internal ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
		{
			NestedException = nestedException;
		}

		internal Exception NestedException { get; }
	}

	internal sealed class ModuleUninitializer
	{
		internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

		internal readonly Stack<EventHandler> handlers = new Stack<EventHandler>();

		private ModuleUninitializer()
		{
			AppDomain.CurrentDomain.DomainUnload += Uninitialize;
			AppDomain.CurrentDomain.ProcessExit += Uninitialize;
		}

		internal void AddHandler(EventHandler handler)
		{
			lock (handlers)
			{
				handlers.Push(handler);
			}
		}

		/// <summary>
		/// Whichever event comes first, each handler is taken off and called once, the last added
		/// first.
		/// </summary>
		private void Uninitialize(object source, EventArgs arguments)
		{
			while (true)
			{
				EventHandler handler;
				lock (handlers)
				{
					if (handlers.Count == 0)
					{
						return;
					}
					handler = handlers.Pop();
				}
				handler(source, arguments);
			}
		}
	}

	/// <summary>
	/// Its first 8 bytes are the StringRoot of the load-failure message.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct LanguageSupport
	{
	}

	/// <summary>
	/// Names this module, so method tokens resolve against it.
	/// </summary>
	internal class ThisModule
	{
	}
}
