using System.Runtime.InteropServices;

// The native types that Module1 uses. Each is sized to cover the bytes that its callers read or
// write; one that is only passed behind a pointer holds nothing.

namespace libffmpeg
{
	internal struct AVFormatContext
	{
	}

	internal struct AVFrame
	{
	}

	internal struct AVPacket
	{
	}

	internal struct SwrContext
	{
	}

	internal struct AVCodecContext
	{
	}

	internal struct AVCodec
	{
	}

	internal struct AVDictionary
	{
	}

	internal struct AVIOContext
	{
	}

	internal struct AVStream
	{
	}

	internal struct AVOutputFormat
	{
	}

	internal struct SwsContext
	{
	}

	internal struct SwsFilter
	{
	}

	internal struct AVPicture
	{
	}

	internal struct AVIOInterruptCB
	{
	}

	internal struct AVRational
	{
		internal int num;

		internal int den;
	}

	internal enum AVSampleFormat
	{
	}

	internal enum AVCodecID
	{
	}

	internal enum AVPixelFormat
	{
	}
}

internal struct _s__ThrowInfo
{
}

internal struct _EXCEPTION_POINTERS
{
}

/// <summary>
/// char[33]: up to 32 digits and the terminator.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 33)]
internal struct DigitBuffer
{
}

namespace std
{
	internal struct _Container_base0
	{
	}

	/// <summary>
	/// The facet pointer.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct locale
	{
		/// <summary>
		/// The vtable pointer, then the reference count that FacetIncref raises.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Size = 16)]
		internal struct facet
		{
		}
	}

	/// <summary>
	/// The vtable pointer, the what-string pointer, and the flag that says the object owns the
	/// string. The other exceptions begin the same way.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct exception
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct runtime_error
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct system_error
	{
	}

	internal struct ios_base
	{
		[StructLayout(LayoutKind.Sequential, Size = 24)]
		internal struct failure
		{
		}
	}

	internal struct _Lockit
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 16)]
	internal struct _Exception_ptr
	{
	}

	internal struct bh
	{
	}

	internal struct ct
	{
	}

	internal struct wchar_allocator
	{
	}

	internal struct byte_allocator
	{
	}

	internal struct db
	{
	}

	internal struct de
	{
	}

	internal struct _Iterator_base0
	{
	}

	internal struct _Iterator_base12
	{
	}

	/// <summary>
	/// The byte vector: first, last and end-of-storage pointers.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct byte_vector
	{
	}

	/// <summary>
	/// An iterator of byte_vector: the element pointer.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct byte_vector_iterator
	{
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct byte_vector_const_iterator
	{
	}

	internal struct wstring
	{
	}

	internal struct _Scalar_ptr_iterator_tag
	{
	}
}

namespace msclr.interop.details
{
	/// <summary>
	/// The char buffer pointer.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct char_buffer
	{
	}
}

namespace talraNia.Video.FFMPEG
{
	/// <summary>
	/// A GC root: the GCHandle value of the load-failure message.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct StringRoot
	{
	}

	/// <summary>
	/// A GC root of a ReaderPrivateData2.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct ReaderPrivateData2Root
	{
	}

	/// <summary>
	/// A GC root of a ReaderPrivateData.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct ReaderPrivateDataRoot
	{
	}

	/// <summary>
	/// A GC root of a WriterPrivateData.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct WriterPrivateDataRoot
	{
	}

	internal enum __enative_startup_state
	{
		__uninitialized,
		__initialized
	}
}
