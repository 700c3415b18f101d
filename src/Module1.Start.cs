using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace talraNia.Video.FFMPEG
{
	/// <summary>
	/// The module's start state and the start-up, exit-list and lock members that Module1 calls.
	/// </summary>
	internal partial class Module1
	{
		/// <summary>
		/// uint.MaxValue is "no reason recorded": a managed module has no DllMain to record one.
		/// </summary>
		[FixedAddressValueType]
		internal static uint __native_dllmain_reason = uint.MaxValue, __native_vcclrit_reason = uint.MaxValue;

		[FixedAddressValueType]
		internal static __enative_startup_state __native_startup_state;

		/// <summary>
		/// NativeStarted: the native start was done by this module. CexitPending: the native state
		/// was initialized, so _cexit is owed at exit.
		/// </summary>
		[FixedAddressValueType]
		internal static bool PerProcessStarted, NativeStarted, CexitPending, DefaultDomainStarted;

		/// <summary>
		/// Started instances: Initialize raises it, unload and load-failure cleanup lower it.
		/// </summary>
		[FixedAddressValueType]
		internal static int InstanceCount;

		/// <summary>
		/// Begin and end of the process exit list, stored encoded, and its capacity in entries.
		/// </summary>
		[FixedAddressValueType]
		internal unsafe static void* __onexitbegin_m, __onexitend_m;

		[FixedAddressValueType]
		internal static ulong __exit_list_size_m;

		[SecuritySafeCritical]
		unsafe static Module1()
		{
			CrtImplementationDetails.LanguageSupport languageSupport;
			Construct(&languageSupport);
			try
			{
				Initialize(&languageSupport);
			}
			finally
			{
				Destroy(&languageSupport);
			}
		}

		/// <summary>
		/// The module has per-process start work: its process exit list.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool HasPerProcess()
		{
			return true;
		}

		/// <summary>
		/// The module has native start work: the C runtime state that _cexit closes.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool HasNative()
		{
			return true;
		}

		[SecurityCritical]
		internal static void StartDefaultDomain()
		{
			DefaultDomainStarted = true;
			if (HasNative() && !NativeStarted && __native_startup_state == __enative_startup_state.__uninitialized)
			{
				if (!IsInitializationAllowed())
				{
					throw new InvalidOperationException("Managed initialization is refused under the loader lock, while DllMain attaches or detaches the process.");
				}
				__native_startup_state = __enative_startup_state.__initialized;
				CexitPending = NativeStarted = true;
			}
			if (HasPerProcess() && !PerProcessStarted)
			{
				_initatexit_m();
				PerProcessStarted = true;
			}
		}

		[SecurityCritical]
		internal unsafe static void InitializeStages(CrtImplementationDetails.LanguageSupport* self)
		{
			DomainFlag = AppDomain.CurrentDomain.IsDefaultAppDomain();
			if (IsNativeStartupPending())
			{
				InitializeDefaultAppDomain(self);
			}
			Assign((StringRoot*)self, "The C++ module failed to load during appdomain initialization.\n");
			_initatexit_app_domain();
			Initialized = 1;
			InitializeUninitializer(self);
		}

		/// <summary>
		/// The last reference is gone: the process exit runs once per default-domain start.
		/// </summary>
		[SecurityCritical]
		internal unsafe static void UninitializeDefaultDomain()
		{
			if (GetStartupFlag())
			{
				DefaultDomainStarted = false;
				ExitCallback(null);
			}
		}

		[SecurityCritical]
		internal unsafe static void _exit_callback()
		{
			RunExitList(ref __onexitbegin_m, ref __onexitend_m, ref __exit_list_size_m);
		}

		[SecurityCritical]
		internal unsafe static void _app_exit_callback()
		{
			RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain, ref __exit_list_size_app_domain);
		}

		/// <summary>
		/// Calls each entry, stored encoded, from the last to the first, then frees the table and
		/// gives back the lock reference that _initatexit_* took. A list never allocated does
		/// nothing.
		/// </summary>
		[SecurityCritical]
		internal unsafe static void RunExitList(ref void* begin, ref void* end, ref ulong size)
		{
			if (begin == null || !TryEnterLock())
			{
				return;
			}
			try
			{
				void** first = (void**)DecodePointer(begin);
				void** last = (void**)DecodePointer(end);
				while (--last >= first)
				{
					((delegate*<void>)DecodePointer(*last))();
				}
				Marshal.FreeHGlobal(new IntPtr(first));
				begin = null;
				end = null;
				size = 0uL;
			}
			finally
			{
				TryExitLock();
			}
			ReleaseLock();
		}

		[SecurityCritical]
		internal unsafe static void AllocateLockHandle(object value)
		{
			IntPtr handlePointer = (IntPtr)GCHandle.Alloc(value);
			LockHandle = handlePointer.ToPointer();
		}

		[SecuritySafeCritical]
		internal static object GetLockObject()
		{
			ValueType handle = GetLockHandleValue();
			return (handle == null) ? null : ((GCHandle)handle).Target;
		}

		[SecurityCritical]
		internal unsafe static void FreeLockHandle()
		{
			((GCHandle)GetLockHandleValue()).Free();
			LockHandle = null;
		}

		/// <summary>
		/// Byte-vector copy assignment: self gets _Right's bytes, in new storage only when its
		/// capacity is short.
		/// </summary>
		internal unsafe static void CopyAssign(std.byte_vector* self, std.byte_vector* _Right)
		{
			if (self == _Right)
			{
				return;
			}
			byte** mine = (byte**)self;
			byte** theirs = (byte**)_Right;
			ulong count = (ulong)(theirs[1] - theirs[0]);
			if ((ulong)(mine[2] - mine[0]) < count)
			{
				delete(mine[0]);
				mine[0] = (byte*)@new(count);
				mine[2] = mine[0] + count;
			}
			memmove(mine[0], theirs[0], count);
			mine[1] = mine[0] + count;
		}
	}
}
