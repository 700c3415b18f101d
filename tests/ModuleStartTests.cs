/*
 * Drives Module1's static state through start, load-failure cleanup, unload, lock references and
 * the loader-lock check. Each finally puts the state back so the shared module stays started for
 * the next test. Exit entries and handlers log by appending to a process environment variable,
 * which every AppDomain of the process shares, so the order of calls can be read back as a string.
 */
using System;
using talraNia.Video.FFMPEG;
using talraNia.Video.FFMPEG.CrtImplementationDetails;
using Xunit;

/// <summary>
/// The module's start, load failure, unload and lock. Each test puts back the module state that it
/// changes.
/// </summary>
public unsafe class ModuleStartTests
{
	private const string Record = "TALRANIA_FFMPEG_TEST_RECORD";

	private static void Note(string what)
	{
		// An unset variable reads as null and concatenates as empty, so the first note starts the
		// record.
		Environment.SetEnvironmentVariable(Record, Environment.GetEnvironmentVariable(Record) + what);
	}

	private static void First()
	{
		Note("1");
	}

	private static void Second()
	{
		Note("2");
	}

	private static void Process()
	{
		Note("p");
	}

	private static void Throw()
	{
		throw new InvalidCastException("exit entry");
	}

	/// <summary>
	/// Adds an entry to an exit list as _initatexit_* lays it out: both ends and each entry are
	/// stored encoded.
	/// </summary>
	private static void AddExitEntry(ref void* end, delegate*<void> entry)
	{
		// Writes at the decoded end with no capacity check; a started list has room for 32
		// entries, as the first test asserts, and no test adds more than three.
		void** last = (void**)Module1.DecodePointer(end);
		*last = Module1.EncodePointer(entry);
		end = Module1.EncodePointer(last + 1);
	}

	private static void Start()
	{
		LanguageSupport languageSupport;
		// Mirrors the static constructor: the LanguageSupport is destroyed even when Initialize
		// throws.
		Module1.Construct(&languageSupport);
		try
		{
			Module1.Initialize(&languageSupport);
		}
		finally
		{
			Module1.Destroy(&languageSupport);
		}
	}

	[Fact]
	public void TouchingTheLibraryStartsTheModule()
	{
		Assert.Equal(AppDomain.CurrentDomain.IsDefaultAppDomain(), Module1.DomainFlag);
		Assert.Equal(1, Module1.Initialized);
		Assert.Equal(1, Module1.InstanceCount);
		// Each exit list starts allocated and empty, with begin equal to end and room for 32
		// entries.
		Assert.True(Module1.__onexitbegin_m != null && Module1.__onexitbegin_m == Module1.__onexitend_m && Module1.__exit_list_size_m == 32uL);
		Assert.True(Module1.__onexitbegin_app_domain != null && Module1.__onexitbegin_app_domain == Module1.__onexitend_app_domain && Module1.__exit_list_size_app_domain == 32uL);
		Assert.True(Module1.HasLockObject());
		// One lock reference per exit list; RunExitList gives one back as it frees its list.
		Assert.Equal(2, Module1.LockCount);
		Assert.True(Module1.NativeStarted && Module1.CexitPending && Module1.PerProcessStarted && Module1.DefaultDomainStarted);
		Assert.Equal(__enative_startup_state.__initialized, Module1.__native_startup_state);
		Assert.Contains(Module1.DomainUnload, ModuleUninitializer._ModuleUninitializer.handlers);
	}

	[Fact]
	public void AStartRefusedUnderTheLoaderLockFailsWithItsStagesMessage()
	{
		int started = Module1.InstanceCount;
		// Clearing the native start and recording reason 1, an attach as the theory below shows,
		// makes StartDefaultDomain throw its refusal.
		Module1.NativeStarted = false;
		Module1.__native_startup_state = __enative_startup_state.__uninitialized;
		Module1.__native_dllmain_reason = 1u;
		try
		{
			ModuleLoadException failure = Assert.Throws<ModuleLoadException>(Start);
			Assert.Equal("The C++ module failed to load while attempting to initialize the default appdomain.\n", failure.Message);
			Assert.IsType<InvalidOperationException>(failure.InnerException);
			// The failed start undoes its instance count and frees the app-domain exit list.
			Assert.Equal(started, Module1.InstanceCount);
			Assert.True(Module1.__onexitbegin_app_domain == null);

			// The cleanup runs the app-domain exit list again; an entry that throws there reaches
			// the caller beside the refusal.
			Module1._initatexit_app_domain();
			AddExitEntry(ref Module1.__onexitend_app_domain, &Throw);
			ModuleLoadExceptionHandlerException nested = Assert.Throws<ModuleLoadExceptionHandlerException>(Start);
			Assert.IsType<InvalidOperationException>(nested.InnerException);
			Assert.IsType<InvalidCastException>(nested.NestedException);
			Assert.Equal(started, Module1.InstanceCount);
		}
		finally
		{
			Module1.__native_dllmain_reason = uint.MaxValue;
			// The throwing entry stops RunExitList before it frees the table, so the list keeps
			// that entry; setting end back to begin empties it. StartDefaultDomain then redoes the
			// native start that the test cleared.
			Module1.__onexitend_app_domain = Module1.__onexitbegin_app_domain;
			Module1.StartDefaultDomain();
		}
	}

	[Fact]
	public void DomainUnloadRunsTheExitListsLastFirstOnceAndStopsTheModule()
	{
		Environment.SetEnvironmentVariable(Record, null);
		AddExitEntry(ref Module1.__onexitend_app_domain, &First);
		AddExitEntry(ref Module1.__onexitend_app_domain, &Second);
		AddExitEntry(ref Module1.__onexitend_m, &Process);
		try
		{
			// DomainUnload is called directly and twice; the second call must add nothing to the
			// record.
			Module1.DomainUnload(null, EventArgs.Empty);
			Module1.DomainUnload(null, EventArgs.Empty);
			// The app-domain list runs last-added first, so 2 then 1, and then the process list
			// gives p.
			Assert.Equal("21p", Environment.GetEnvironmentVariable(Record));
			Assert.Equal(0, Module1.InstanceCount);
			Assert.True(Module1.__onexitbegin_m == null && Module1.__onexitbegin_app_domain == null);
			Assert.False(Module1.PerProcessStarted || Module1.NativeStarted || Module1.CexitPending || Module1.DefaultDomainStarted || Module1.HasLockObject());
			Assert.Equal(__enative_startup_state.__uninitialized, Module1.__native_startup_state);
		}
		finally
		{
			Module1.ResetUninitialized();
			// Start registers DomainUnload with the uninitializer again; the pop removes that
			// copy, leaving the one from the first start.
			Start();
			ModuleUninitializer._ModuleUninitializer.handlers.Pop();
		}
	}

	[Fact]
	public void DomainUnloadDoesNothingWhileNotInitialized()
	{
		Module1.ResetInitialized();
		try
		{
			// With Initialized cleared, unload does nothing: Uninitialized stays 0 and the
			// instance count stays 1.
			Module1.DomainUnload(null, EventArgs.Empty);
			Assert.Equal(0, Module1.Uninitialized);
			Assert.Equal(1, Module1.InstanceCount);
		}
		finally
		{
			Module1.Initialized = 1;
		}
	}

	private static void StartAndNoteUnload()
	{
		AddExitEntry(ref Module1.__onexitend_app_domain, &First);
		Module1.RegisterUnloadHandler((source, arguments) => Note("a"));
		Module1.RegisterUnloadHandler((source, arguments) => Note("b"));
	}

	[Fact]
	public void UnloadingADomainCallsItsHandlersLastAddedFirst()
	{
		Environment.SetEnvironmentVariable(Record, null);
		// AppDomain.CreateDomain works only on .NET Framework; the new domain gets its own copy of
		// the module's statics, started when StartAndNoteUnload first touches Module1.
		AppDomain domain = AppDomain.CreateDomain("unload", null, AppDomain.CurrentDomain.SetupInformation);
		domain.DoCallBack(StartAndNoteUnload);
		AppDomain.Unload(domain);
		// The uninitializer pops the last-added handler first: b, then a, then the DomainUnload
		// registered at the domain's start, which runs the app-domain list and notes 1.
		Assert.Equal("ba1", Environment.GetEnvironmentVariable(Record));
	}

	[Fact]
	public void TheLockObjectLivesWhileItHasReferences()
	{
		object first = Module1.GetLockObject();
		Module1.AddLockReference();
		// Starts from the two references of a started module.
		Assert.Equal(3, Module1.LockCount);
		Assert.Same(first, Module1.GetLockObject());
		Module1.RemoveLockReference();
		Module1.RemoveLockReference();
		Module1.RemoveLockReference();
		Assert.Equal(0, Module1.LockCount);
		// At zero the lock object is gone, so both entering and leaving the lock fail.
		Assert.False(Module1.HasLockObject() || Module1.TryEnterLock() || Module1.TryExitLock());
		Module1.AddLockReference();
		Module1.AddLockReference();
		Assert.Equal(2, Module1.LockCount);
		// Adding from zero creates a new object; ending at two puts back the module's count.
		Assert.NotSame(first, Module1.GetLockObject());
		Assert.True(Module1.TryEnterLock() && Module1.TryExitLock());
	}

	/// <summary>
	/// Each row is the dllmain reason, the vcclrit reason and whether start is allowed. Reason 1
	/// (attach) and 0 (detach) refuse; uint.MaxValue, meaning none recorded, and 2 allow. A
	/// recorded vcclrit reason allows even an attach.
	/// </summary>
	[Theory]
	[InlineData(uint.MaxValue, uint.MaxValue, true)]
	[InlineData(1u, uint.MaxValue, false)]
	[InlineData(0u, uint.MaxValue, false)]
	[InlineData(2u, uint.MaxValue, true)]
	[InlineData(1u, 0u, true)]
	public void InitializationIsRefusedUnderDllMainAttachOrDetach(uint dllMainReason, uint vcclritReason, bool allowed)
	{
		Module1.__native_dllmain_reason = dllMainReason;
		Module1.__native_vcclrit_reason = vcclritReason;
		try
		{
			Assert.Equal(allowed, Module1.IsInitializationAllowed());
			Assert.Equal(dllMainReason != uint.MaxValue, Module1.IsDllMainReasonSet());
			Assert.Equal(dllMainReason == 1u, Module1.IsDllMainAttach());
			Assert.Equal(dllMainReason == 0u, Module1.IsDllMainDetach());
			Assert.Equal(vcclritReason != uint.MaxValue, Module1.IsVcclritReasonSet());
		}
		finally
		{
			Module1.__native_dllmain_reason = Module1.__native_vcclrit_reason = uint.MaxValue;
		}
	}
}
