/*
 * Checks that the reader, second reader and writer interrupt callbacks return 0 to go on and 1 to
 * abort, based on the private data a root holds. Also checks how a root is destroyed. Each test
 * builds its data, roots it with Construct, runs the three polls through AssertPolls and then
 * destroys the root.
 */
using System;
using talraNia.Video.FFMPEG;
using Xunit;

public unsafe class InterruptCallbackTests
{
	/// <summary>
	/// With Timeout 5000: a fresh packet continues (0); Abort, or 6000 ms since the last packet,
	/// aborts (1).
	/// </summary>
	private static void AssertPolls(Func<int> poll, Action<long, bool> set)
	{
		set(Module1.GetTickCount(), false);
		Assert.Equal(0, poll());
		set(Module1.GetTickCount(), true);
		Assert.Equal(1, poll());
		set(Module1.GetTickCount() - 6000L, false);
		Assert.Equal(1, poll());
	}

	[Fact]
	public void ReaderCallbackAbortsOnAbortOrTimeoutAndItsRootDies()
	{
		ReaderPrivateData data = new ReaderPrivateData { Timeout = 5000 };
		ReaderPrivateDataRoot root;
		ReaderPrivateDataRoot* rootPointer = &root;
		Module1.Construct(rootPointer, data);
		// The lambda changes data after Construct, and the poll sees each change because the root
		// refers to this same object.
		AssertPolls(() => Module1.ReaderInterruptCallback(rootPointer), (tick, abort) => { data.LastPacket = tick; data.Abort = abort; });
		// With flags 0, DeletingDestroy does not free the root's storage, which is on the stack
		// here, and it returns the root's own pointer.
		Assert.True(Module1.DeletingDestroy(rootPointer, 0u) == rootPointer);
		// The handle word is zeroed, so reading the Target through it throws.
		Assert.Equal(0L, *(long*)rootPointer);
		Assert.Throws<InvalidOperationException>(() => Module1.Target(rootPointer));
	}

	[Fact]
	public void Reader2CallbackAbortsOnAbortOrTimeout()
	{
		ReaderPrivateData2 data = new ReaderPrivateData2 { Timeout = 5000 };
		ReaderPrivateData2Root root;
		ReaderPrivateData2Root* rootPointer = &root;
		Module1.Construct(rootPointer, data);
		AssertPolls(() => Module1.Reader2InterruptCallback(rootPointer), (tick, abort) => { data.LastPacket = tick; data.Abort = abort; });
		Module1.Destroy(rootPointer);
	}

	[Fact]
	public void WriterCallbackAbortsOnAbortOrTimeout()
	{
		WriterPrivateData data = new WriterPrivateData { Timeout = 5000 };
		WriterPrivateDataRoot root;
		WriterPrivateDataRoot* rootPointer = &root;
		Module1.Construct(rootPointer, data);
		AssertPolls(() => Module1.WriterInterruptCallback(rootPointer), (tick, abort) => { data.LastPacket = tick; data.Abort = abort; });
		Module1.Destroy(rootPointer);
	}

	[Fact]
	public void DeletingDestroyWithBitZeroFreesTheStorage()
	{
		// The storage comes from @new, so setting bit 0 of the flags asks DeletingDestroy to free
		// it along with the handle; the returned pointer still equals root.
		ReaderPrivateData2Root* root = (ReaderPrivateData2Root*)Module1.@new(8uL);
		Module1.Construct(root, new ReaderPrivateData2());
		Assert.True(Module1.DeletingDestroy(root, 1u) == root);
	}
}
