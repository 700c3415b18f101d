/*
 * Exercises Module1's native helpers by laying out native structs by hand in stack memory and
 * reading back the words and bytes they change. Covered are error reporting, a char buffer's
 * ownership, integer formatting, char moves, byte-vector iterators and assignment, locale and
 * exception copies, and resolving a method from its metadata token.
 */
using System.Reflection;
using talraNia.Video.FFMPEG;
using Xunit;

public unsafe class RuntimeHelperTests
{
	[Fact]
	public void ReportErrorReachesAvStrerrorAndReturnsMinusOne()
	{
		// AVERROR(ENOENT): av_strerror must be found in libavutil, or the call throws.
		Assert.Equal(-1, Module1.ReportError(-2));
	}

	[Fact]
	public void CharBufferHandsItsBufferOverOnRelease()
	{
		msclr.interop.details.char_buffer buffer;
		Module1.Construct(&buffer, 16uL);
		sbyte* held = Module1.GetBuffer(&buffer);
		Assert.True(held != null);
		// ReleaseBuffer hands the storage to the caller and zeroes the buffer's pointer, so the
		// caller frees it with FreeMemory after Destroy.
		Assert.True(Module1.ReleaseBuffer(&buffer) == held);
		Assert.Equal(0L, *(long*)&buffer);
		Module1.Destroy(&buffer);
		Module1.FreeMemory(held);
	}

	[Fact]
	public void FormatIntegerWritesDigitsAndRefusesABadRadix()
	{
		DigitBuffer digits;
		// Radix 10 writes a minus sign, while radix 2 writes -1 as its 32-bit pattern of 32 ones.
		// Radix 37 is refused with 22 and leaves an empty string.
		Assert.Equal(0, Module1.FormatInteger(-255, &digits, 10));
		Assert.Equal("-255", new string((sbyte*)&digits));
		Assert.Equal(0, Module1.FormatInteger(-1, &digits, 2));
		Assert.Equal(new string('1', 32), new string((sbyte*)&digits));
		Assert.Equal(0, Module1.FormatInteger(255, &digits, 16));
		Assert.Equal("ff", new string((sbyte*)&digits));
		Assert.Equal(22, Module1.FormatInteger(255, &digits, 37));
		Assert.Equal("", new string((sbyte*)&digits));
	}

	[Fact]
	public void CharMovesAllowOverlapAndCharAssignCopiesOne()
	{
		fixed (char* text = "abcdef".ToCharArray())
		{
			// Copying 4 chars one place right over themselves puts abcd at 1 to 4, giving aabcdf.
			// CharMove then copies bcd left to 0, giving bcdcdf, and CharAssign copies text[0]
			// into text[5].
			Module1.wmemmove(text + 1, text, 4uL);
			Assert.Equal("aabcdf", new string(text, 0, 6));
			Module1.CharMove(text, text + 2, 3uL);
			Assert.Equal("bcdcdf", new string(text, 0, 6));
			Module1.CharAssign(text + 5, text);
			Assert.Equal("bcdcdb", new string(text, 0, 6));
		}
	}

	[Fact]
	public void ByteVectorIteratorsWalkAndCompareItsBytes()
	{
		byte* bytes = stackalloc byte[] { 1, 2, 3, 4 };
		std.byte_vector vector;
		byte** parts = (byte**)&vector;
		parts[0] = bytes;
		// A full vector: first points at the bytes, and last and end-of-storage both point 4 bytes
		// on.
		parts[1] = parts[2] = bytes + 4;
		std.byte_vector_iterator at;
		Module1.Begin(&vector, &at);
		Assert.Equal(1, *Module1.Dereference(&at));
		// Advancing by 1 and then incrementing reaches index 2, whose value is 3.
		Assert.Equal(3, *Module1.Dereference(Module1.Increment(Module1.Advance(&at, 1L))));
		Assert.Equal(4, *Module1.ElementAt(&vector, 3uL));
		std.byte_vector_const_iterator left, right;
		Module1.Construct(&left, bytes, null);
		Module1.Construct(&right, bytes + 1, null);
		Assert.True(Module1.NotEqual(&left, &right) && !Module1.Equal(&left, &right));
		Module1.Increment(&left);
		Assert.True(Module1.Equal(&left, &right) && !Module1.NotEqual(&left, &right));
		byte* first = bytes, second = bytes + 2;
		Module1.Swap(&first, &second);
		Assert.True(first == bytes + 2 && second == bytes);
		// ConstructValue writes bytes[3], which is 4, into bytes[0], and ConstructElement writes
		// bytes[2], which is 3, into bytes[1]. With a null destination both write nothing, so the
		// bytes end 4 3 3 4.
		Module1.ConstructValue(null, bytes, bytes + 3);
		Module1.ConstructElement(null, bytes + 1, bytes + 2);
		Module1.ConstructValue(null, null, bytes);
		Module1.ConstructElement(null, null, bytes);
		Assert.Equal(new byte[] { 4, 3, 3, 4 }, new[] { bytes[0], bytes[1], bytes[2], bytes[3] });
	}

	[Fact]
	public void AssignCopiesIntoNewStorageOnlyWhenTheTargetIsShort()
	{
		byte* source = stackalloc byte[] { 7, 8, 9 };
		byte* roomy = stackalloc byte[4];
		std.byte_vector right, left;
		byte** rightParts = (byte**)&right;
		byte** leftParts = (byte**)&left;
		rightParts[0] = source;
		rightParts[1] = rightParts[2] = source + 3;
		leftParts[0] = leftParts[1] = roomy;
		leftParts[2] = roomy + 4;
		// Capacity is end-of-storage minus first, here 4, which is enough for 3 bytes. So the
		// storage stays and only last moves, to roomy + 3.
		Module1.Assign(&left, &right);
		Assert.True(leftParts[0] == roomy && leftParts[1] == roomy + 3 && leftParts[2] == roomy + 4);
		Assert.Equal(9, roomy[2]);
		// All three pointers equal means capacity 0, so Assign allocates 3 bytes and
		// end-of-storage becomes first + 3.
		leftParts[0] = leftParts[1] = leftParts[2] = (byte*)Module1.@new(1uL);
		Module1.Assign(&left, &right);
		Assert.True(leftParts[1] == leftParts[0] + 3 && leftParts[2] == leftParts[0] + 3);
		Assert.Equal(new byte[] { 7, 8, 9 }, new[] { leftParts[0][0], leftParts[0][1], leftParts[0][2] });
		// Assigning a vector to itself leaves its bytes unchanged.
		Module1.Assign(&left, &left);
		Assert.Equal(8, leftParts[0][1]);
		Module1.delete(leftParts[0]);
	}

	[Fact]
	public void CopiesShareTheFacetAndExceptionPointersAndDestroyFreesAnOwnedWhat()
	{
		long* facet = stackalloc long[] { 0L, 1L };
		long locale = (long)facet, copy;
		// The locale's word is the facet pointer; Copy shares it and raises the facet's count, its
		// second word, from 1 to 2.
		Module1.Copy((std.locale*)&copy, (std.locale*)&locale);
		Assert.Equal(locale, copy);
		Assert.Equal(2L, facet[1]);

		long* error = stackalloc long[] { 0L, (long)Module1.AllocateMemory(8uL), 1L };
		// The words are the vtable, the what-pointer and the owns flag. With flag 1, Destroy frees
		// the what and zeroes its pointer; with flag 0 it leaves the pointer alone.
		Module1.Destroy((std.runtime_error*)error);
		Assert.Equal(0L, error[1]);
		error[1] = locale;
		error[2] = 0L;
		Module1.Destroy((std.runtime_error*)error);
		Assert.Equal(locale, error[1]);

		long* pointers = stackalloc long[] { 11L, 12L, 0L, 0L };
		// Copying an _Exception_ptr copies both of its words.
		Module1.Copy((std._Exception_ptr*)(pointers + 2), (std._Exception_ptr*)pointers);
		Assert.True(pointers[2] == 11L && pointers[3] == 12L);
	}

	[Fact]
	public void ResolveMethodPointerCallsTheMethodOfAToken()
	{
		// Forward(byte*) is found by reflection; its metadata token, cast to a pointer, resolves
		// to a callable pointer that returns its argument.
		int token = typeof(Module1).GetMethod("Forward", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(byte*) }, null).MetadataToken;
		delegate*<byte*, byte*> forward = (delegate*<byte*, byte*>)Module1.ResolveMethodPointer((delegate*<void*>)token);
		byte value;
		Assert.True(forward(&value) == &value);
	}
}
