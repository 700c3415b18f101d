/*
 * Declares the native entry points used for FFmpeg demuxing, decoding, encoding, resampling,
 * scaling and muxing, next to C runtime and Windows helpers. It also holds small pointer-level
 * helpers for strings, byte vectors, locales and exceptions, and the bookkeeping that starts and
 * stops the module. A managed object reaches native callbacks through a root: Construct stores a
 * GCHandle in the root's first pointer-sized slot, Target reads the object back, and Destroy frees
 * the handle and zeroes the slot, so these calls must run in that order. The interrupt callbacks
 * read LastPacket, Timeout and Abort through such roots. Initialize counts module instances and
 * keeps the current failure message in a StringRoot. DomainUnload and CleanupAfterLoadFailure undo
 * that count, and the lock helpers reference-count one shared lock object.
 */
using talraNia.Video.FFMPEG;
using libffmpeg;
using System;
using System.Diagnostics;

using System.Security;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;

namespace talraNia.Video.FFMPEG
{
	internal partial class Module1 {
		/// <summary>
		/// Set back to Progress.State.None by ResetFirstProgressState.
		/// </summary>
		[FixedAddressValueType]
		internal static CrtImplementationDetails.Progress.State FirstProgressState;

		/// <summary>
		/// Cleared to false by ResetDomainFlag.
		/// </summary>
		[FixedAddressValueType]
		internal static bool DomainFlag;

		/// <summary>
		/// Set back to Progress.State.None by ResetSecondProgressState.
		/// </summary>
		[FixedAddressValueType]
		internal static CrtImplementationDetails.Progress.State SecondProgressState;

		/// <summary>
		/// Set back to Progress.State.None by ResetThirdProgressState.
		/// </summary>
		[FixedAddressValueType]
		internal static CrtImplementationDetails.Progress.State ThirdProgressState;

		/// <summary>
		/// DomainUnload atomically swaps this to 1, so only the first unload that finds it at 0
		/// runs teardown. ResetUninitialized sets it back to 0.
		/// </summary>
		[FixedAddressValueType]
		internal static int Uninitialized;

		/// <summary>
		/// DomainUnload does nothing while this is 0, so teardown only happens after this flag has
		/// been set to a nonzero value.
		/// </summary>
		[FixedAddressValueType]
		internal static int Initialized;

		/// <summary>
		/// Set back to Progress.State.None by ResetFourthProgressState.
		/// </summary>
		[FixedAddressValueType]
		internal static CrtImplementationDetails.Progress.State FourthProgressState;

		/// <summary>
		/// Capacity of the app-domain exit table in entries. _initatexit_app_domain sets it to 32,
		/// which fills its 256-byte block at 8 bytes per entry.
		/// </summary>
		[FixedAddressValueType]
		internal static ulong __exit_list_size_app_domain;

		/// <summary>
		/// Start of the app-domain exit table. It is stored already passed through EncodePointer,
		/// so it must go through DecodePointer before it is dereferenced.
		/// </summary>
		[FixedAddressValueType]
		internal unsafe static void* __onexitbegin_app_domain;

		/// <summary>
		/// End of the used part of the exit table, also stored encoded. It starts equal to the
		/// begin pointer, which means the table holds no entries yet.
		/// </summary>
		[FixedAddressValueType]
		internal unsafe static void* __onexitend_app_domain;

		/// <summary>
		/// Number of outstanding lock references. AddLockReference resets it to 0 when it creates a
		/// new lock object, and RemoveLockReference frees the handle when it drops to 0.
		/// </summary>
		[FixedAddressValueType]
		internal static int LockCount;

		/// <summary>
		/// Raw GCHandle value for the lock object, or null when no handle exists.
		/// GetLockHandleValue turns it back into a GCHandle.
		/// </summary>
		[FixedAddressValueType]
		internal unsafe static void* LockHandle;

		/// <summary>
		/// Reverses EncodePointer. A pointer must be decoded with the same process before use, so
		/// values stored through EncodePointer are only meaningful after this call.
		/// </summary>
		[SuppressUnmanagedCodeSecurity]
		[DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
		[SecurityCritical]
		public unsafe static extern void* DecodePointer(void* Ptr);

		[DllImport("MSVCR100.dll", EntryPoint = "_encoded_null", CallingConvention = CallingConvention.Cdecl)]
		[SuppressUnmanagedCodeSecurity]
		[SecurityCritical]
		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
		public unsafe static extern void* _encoded_null();

		/// <summary>
		/// Obscures a pointer for storage. The exit-table begin pointers set up by _initatexit_m
		/// and _initatexit_app_domain are kept in this encoded form.
		/// </summary>
		[DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
		[SuppressUnmanagedCodeSecurity]
		[SecurityCritical]
		public unsafe static extern void* EncodePointer(void* Ptr);

		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern void ContainerOrphanAll(std._Container_base0* p0);

		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern void ContainerSwapAll(std._Container_base0* p0, std._Container_base0* p1);

		/// <summary>
		/// Adds a reference to a locale facet. Copy(std.locale*, ...) calls it so that two locales
		/// can share one facet.
		/// </summary>
		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern void FacetIncref(std.locale.facet* p0);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern AVFormatContext* OpenFormatContext(sbyte* p0, int p1, int p2, sbyte* p3, sbyte* p4, sbyte* p5, void* p6);

		/// <summary>
		/// Converts an int to text in the given radix, writing into a buffer whose size is passed
		/// in bytes. FormatInteger is the caller.
		/// </summary>
		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern int _itoa_s(int p0, sbyte* p1, ulong p2, int p3);

		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern void FreeString(sbyte* p0);

		/// <summary>
		/// FFmpeg frees the frame and sets the pointed-to AVFrame pointer to null, which is why it
		/// takes a pointer to the pointer.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern void av_frame_free(AVFrame** p0);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern void av_free_packet(AVPacket* p0);

		/// <summary>
		/// Resamples up to the given number of input samples per channel into the output planes. It
		/// returns the samples written per channel, or a negative FFmpeg error code.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern int swr_convert(SwrContext* p0, byte** p1, int p2, byte** p3, int p4);

		/// <summary>
		/// Decodes one packet. The int pointer receives nonzero when a complete frame was produced,
		/// and the return value is the number of bytes consumed or a negative error code.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern int avcodec_decode_audio4(AVCodecContext* p0, AVFrame* p1, int* p2, AVPacket* p3);

		/// <summary>
		/// Reads the next packet into the given AVPacket. It returns 0 on success and a negative
		/// code at end of input or on error.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern int av_read_frame(AVFormatContext* p0, AVPacket* p1);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern void av_frame_unref(AVFrame* p0);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern AVFrame* av_frame_alloc();

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern void av_init_packet(AVPacket* p0);

		/// <summary>
		/// Frees the resampler and nulls the pointer the caller holds, like av_frame_free.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern void swr_free(SwrContext** p0);

		/// <summary>
		/// Closes the input and sets the caller's AVFormatContext pointer to null.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern void avformat_close_input(AVFormatContext** p0);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern int avcodec_close(AVCodecContext* p0);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern int swr_init(SwrContext* p0);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal static extern long av_get_default_channel_layout(int p0);

		/// <summary>
		/// Creates or reconfigures a resampler from output layout, format and rate followed by
		/// input layout, format and rate. swr_init must succeed before swr_convert is used.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern SwrContext* swr_alloc_set_opts(SwrContext* p0, long p1, AVSampleFormat p2, int p3, long p4, AVSampleFormat p5, int p6, int p7, void* p8);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern int avcodec_open2(AVCodecContext* p0, AVCodec* p1, AVDictionary** p2);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern AVCodec* avcodec_find_decoder(AVCodecID p0);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern int avformat_find_stream_info(AVFormatContext* p0, AVDictionary** p1);

		/// <summary>
		/// Returns milliseconds since system start as an unsigned 32-bit value. The interrupt
		/// callbacks widen it to long before subtracting LastPacket.
		/// </summary>
		[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal static extern uint GetTickCount();

		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		internal unsafe static extern void WriteString(sbyte* p0);

		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern void* AllocateMemory(ulong p0);

		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		internal unsafe static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		[SuppressUnmanagedCodeSecurity]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		internal static extern int __CxxQueryExceptionSize();

		[SuppressUnmanagedCodeSecurity]
		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		internal unsafe static extern int __CxxDetectRethrow(void* p0);

		[MethodImpl(MethodImplOptions.Unmanaged)]
		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		[SuppressUnmanagedCodeSecurity]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		internal unsafe static extern void* @new(ulong p0);

		[SuppressUnmanagedCodeSecurity]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		internal unsafe static extern std.exception* ExceptionConstruct(std.exception* p0, std.exception* p1);

		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		internal unsafe static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

		/// <summary>
		/// Converts UTF-16 text to a multibyte code page. The int pointer reports whether a default
		/// character had to be substituted.
		/// </summary>
		[SuppressUnmanagedCodeSecurity]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		internal unsafe static extern int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

		[MethodImpl(MethodImplOptions.Unmanaged)]
		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern void LockitRelease(std._Lockit* p0);

		[SuppressUnmanagedCodeSecurity]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		internal unsafe static extern std._Lockit* LockitAcquire(std._Lockit* p0, int p1);

		[SuppressUnmanagedCodeSecurity]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		internal unsafe static extern void FreeMemory(void* p0);

		[SuppressUnmanagedCodeSecurity]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		internal unsafe static extern void __ExceptionPtrCopy(void* p0, void* p1);

		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern void delete(void* p0);

		[SuppressUnmanagedCodeSecurity]
		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		internal unsafe static extern void ExceptionDestroy(std.exception* p0);

		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern std.exception* ExceptionConstruct(std.exception* p0, sbyte** p1);

		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		internal unsafe static extern void* memmove(void* p0, void* p1, ulong p2);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern int av_interleaved_write_frame(AVFormatContext* p0, AVPacket* p1);

		/// <summary>
		/// Rescales a timestamp from one time base to another, for example 90 ticks at 1/90000
		/// become 1 at 1/1000.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal static extern long av_rescale_q(long p0, AVRational p1, AVRational p2);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern int avcodec_encode_audio2(AVCodecContext* p0, AVPacket* p1, AVFrame* p2, int* p3);

		/// <summary>
		/// Points the frame's data planes into the caller's buffer without copying. The buffer must
		/// stay alive as long as the frame uses it.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern int avcodec_fill_audio_frame(AVFrame* p0, int p1, AVSampleFormat p2, byte* p3, int p4, int p5);

		/// <summary>
		/// Computes the byte size needed for the given channel count, sample count and sample
		/// format, with the alignment given in the last argument.
		/// </summary>
		[SuppressUnmanagedCodeSecurity]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		internal unsafe static extern int av_samples_get_buffer_size(int* p0, int p1, int p2, AVSampleFormat p3, int p4);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern void av_freep(void* p0);

		[SuppressUnmanagedCodeSecurity]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		internal unsafe static extern int avio_close(AVIOContext* p0);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern int av_write_trailer(AVFormatContext* p0);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern void avcodec_flush_buffers(AVCodecContext* p0);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern int avcodec_is_open(AVCodecContext* p0);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern int avformat_write_header(AVFormatContext* p0, AVDictionary** p1);

		/// <summary>
		/// Opens an I/O context for the URL with the given flags. On success the context is written
		/// through the double pointer.
		/// </summary>
		[SuppressUnmanagedCodeSecurity]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		internal unsafe static extern int avio_open(AVIOContext** p0, sbyte* p1, int p2);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern void av_dump_format(AVFormatContext* p0, int p1, sbyte* p2, int p3);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int av_get_channel_layout_nb_channels(ulong p0);

		[SuppressUnmanagedCodeSecurity]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		internal unsafe static extern AVStream* avformat_new_stream(AVFormatContext* p0, AVCodec* p1);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern AVCodec* avcodec_find_encoder(AVCodecID p0);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern int avformat_alloc_output_context2(AVFormatContext** p0, AVOutputFormat* p1, sbyte* p2, sbyte* p3);

		[SuppressUnmanagedCodeSecurity]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		internal static extern int avformat_network_deinit();

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal static extern int avformat_network_init();

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal static extern void avcodec_register_all();

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal static extern void av_register_all();

		[SuppressUnmanagedCodeSecurity]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		internal unsafe static extern AVFormatContext* OpenFormatContextEx(sbyte* p0, int p1, int p2, sbyte* p3, sbyte* p4, sbyte* p5, int p6, int p7, void* p8);

		[SuppressUnmanagedCodeSecurity]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		internal unsafe static extern int sws_scale(SwsContext* p0, byte** p1, int* p2, int p3, int p4, byte** p5, int* p6);

		/// <summary>
		/// Returns the passed context when its parameters still match, and otherwise frees it and
		/// builds a new one. This allows callers to keep one cached scaler across frames.
		/// </summary>
		[SuppressUnmanagedCodeSecurity]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		internal unsafe static extern SwsContext* sws_getCachedContext(SwsContext* p0, int p1, int p2, AVPixelFormat p3, int p4, int p5, AVPixelFormat p6, int p7, SwsFilter* p8, SwsFilter* p9, double* p10);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern int avcodec_decode_video2(AVCodecContext* p0, AVFrame* p1, int* p2, AVPacket* p3);

		[SuppressUnmanagedCodeSecurity]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		internal unsafe static extern int av_seek_frame(AVFormatContext* p0, int p1, long p2, int p3);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern void sws_freeContext(SwsContext* p0);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern int av_dict_set(AVDictionary** p0, sbyte* p1, sbyte* p2, int p3);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern int av_opt_set(void* p0, sbyte* p1, sbyte* p2, int p3);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern int avpicture_alloc(AVPicture* p0, AVPixelFormat p1, int p2, int p3);

		[SuppressUnmanagedCodeSecurity]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		internal unsafe static extern int avcodec_encode_video2(AVCodecContext* p0, AVPacket* p1, AVFrame* p2, int* p3);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern void avpicture_free(AVPicture* p0);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern int avio_closep(AVIOContext** p0);

		/// <summary>
		/// Like avio_open, but it also takes an interrupt callback. The Reader and Writer interrupt
		/// callbacks in this class fit that callback's signature of void pointer in, int out.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern int avio_open2(AVIOContext** p0, sbyte* p1, int p2, AVIOInterruptCB* p3, AVDictionary** p4);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern AVFormatContext* avformat_alloc_context();

		[SuppressUnmanagedCodeSecurity]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		internal unsafe static extern AVOutputFormat* av_guess_format(sbyte* p0, sbyte* p1, sbyte* p2);

		[MethodImpl(MethodImplOptions.Unmanaged)]
		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern void* calloc(ulong p0, ulong p1);

		/// <summary>
		/// Writes a readable message for an FFmpeg error code into the buffer, truncated to the
		/// given byte size. ReportError uses a 64-byte buffer.
		/// </summary>
		[DllImport("avutil", CallingConvention = CallingConvention.Cdecl)]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern int av_strerror(int p0, sbyte* p1, ulong p2);

		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		internal unsafe static extern void* _getFiberPtrId();

		[SuppressUnmanagedCodeSecurity]
		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		internal static extern void _amsg_exit(int p0);

		[SuppressUnmanagedCodeSecurity]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
		internal static extern void __security_init_cookie();

		/// <summary>
		/// Blocks the calling thread for the given number of milliseconds.
		/// </summary>
		[SuppressUnmanagedCodeSecurity]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		[DllImport("KERNEL32.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		internal static extern void Sleep(uint p0);

		/// <summary>
		/// Runs C runtime exit processing without ending the process. ExitCallback calls it only
		/// while CexitPending is set.
		/// </summary>
		[SuppressUnmanagedCodeSecurity]
		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		internal static extern void _cexit();

		[MethodImpl(MethodImplOptions.Unmanaged)]
		[SuppressUnmanagedCodeSecurity]
		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		internal unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

		[DllImport("MSVCR100.dll", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
		[SuppressUnmanagedCodeSecurity]
		[MethodImpl(MethodImplOptions.Unmanaged)]
		internal static extern void terminate();

		/// <summary>
		/// _N counts UTF-16 characters, so it is doubled to get bytes: 5 characters move 10 bytes.
		/// memmove keeps the result correct when the ranges overlap.
		/// </summary>
		internal unsafe static char* wmemmove(char* _S1, char* _S2, ulong _N)
		{
			return (char*)memmove(_S1, _S2, _N * 2uL);
		}

		[SpecialName]
		internal unsafe static std._Exception_ptr* Copy(std._Exception_ptr* self, std._Exception_ptr* _Rhs)
		{
			// The runtime does the copy. Returning self lets assignments be chained.
			__ExceptionPtrCopy(self, _Rhs);
			return self;
		}

		/// <summary>
		/// Placement form: nothing is allocated, and the storage the caller supplied is returned
		/// unchanged.
		/// </summary>
		internal unsafe static void* @new(ulong size, void* _Where)
		{
			return _Where;
		}

		/// <summary>
		/// Matching placement delete. It frees nothing because the storage belongs to the caller,
		/// and it exists so that ConstructValue and ConstructElement can call it on failure.
		/// </summary>
		internal unsafe static void delete(void* pointer, void* place)
		{
		}

		/// <summary>
		/// Same conversion as wmemmove: _Count is in characters, and each character is 2 bytes.
		/// </summary>
		internal unsafe static char* CharMove(char* _First1, char* _First2, ulong _Count)
		{
			return (char*)memmove(_First1, _First2, _Count * 2uL);
		}

		internal unsafe static void CharAssign(char* _Left, char* _Right)
		{
			*_Left = *_Right;
		}

		internal unsafe static void Adopt(std._Iterator_base0* self, void* parent)
		{
		}

		internal unsafe static void Destroy(std._Iterator_base12* self)
		{
		}

		/// <summary>
		/// Copies no data; self is returned as it stands.
		/// </summary>
		[SpecialName]
		internal unsafe static std.bh* Copy(std.bh* self, std.bh* other)
		{
			return self;
		}

		internal unsafe static void Destroy(std.runtime_error* self)
		{
			// Casts down to std.exception and runs its destructor. This relies on the exception
			// part sitting at the start of the object.
			ExceptionDestroy((std.exception*)self);
		}

		[SpecialName]
		internal unsafe static std.locale* Copy(std.locale* self, std.locale* _Right)
		{
			// The first 8 bytes of a locale hold its facet pointer. Copying that pointer makes
			// both locales share the facet, and FacetIncref then adds a reference so that each
			// locale's release stays balanced.
			long facet = *(long*)_Right;
			*(long*)self = facet;
			FacetIncref((std.locale.facet*)facet);
			return self;
		}

		internal unsafe static void Destroy(std.system_error* self)
		{
			ExceptionDestroy((std.exception*)self);
		}

		internal unsafe static void Destroy(std.ios_base.failure* self)
		{
			ExceptionDestroy((std.exception*)self);
		}

		/// <summary>
		/// FFmpeg polls this during blocking I/O. A nonzero result aborts the operation and 0 lets
		/// it continue. ctx must be storage set up by Construct(ReaderPrivateData2Root*, ...) whose handle has not been
		/// freed.
		/// </summary>
		internal unsafe static int Reader2InterruptCallback(void* ctx)
		{
			ref long lastPacket = ref Target((ReaderPrivateData2Root*)ctx).LastPacket;
			// Elapsed time is the widened tick count minus LastPacket, and the call aborts once it
			// exceeds Timeout or once Abort is set. Example: LastPacket 10000, current tick 14000
			// and Timeout 3000 give 4000 > 3000, so it returns 1. Each Target call resolves the
			// GCHandle again.
			if ((long)GetTickCount() - lastPacket <= Target((ReaderPrivateData2Root*)ctx).Timeout && !Target((ReaderPrivateData2Root*)ctx).Abort)
			{
				return 0;
			}
			return 1;
		}

		/// <summary>
		/// Destroy always runs first to release the handle. The storage itself is freed only when
		/// bit 0 of flags is set, and the returned pointer may be used only when that bit was
		/// clear.
		/// </summary>
		internal unsafe static void* DeletingDestroy(ReaderPrivateData2Root* self, uint flags)
		{
			Destroy(self);
			if ((flags & 1u) != 0)
			{
				delete(self);
			}
			return self;
		}

		/// <summary>
		/// Allocates _size bytes and stores the pointer in the buffer's only slot. GetBuffer,
		/// ReleaseBuffer and Destroy all read that same slot.
		/// </summary>
		internal unsafe static msclr.interop.details.char_buffer* Construct(msclr.interop.details.char_buffer* self, ulong _size)
		{
			*(void**)self = AllocateMemory(_size);
			return self;
		}

		internal unsafe static void Destroy(msclr.interop.details.char_buffer* self)
		{
			// Frees whatever the slot holds. After ReleaseBuffer the slot is 0, so a buffer that
			// was handed out is not freed here.
			FreeMemory(*(void**)self);
		}

		internal unsafe static sbyte* GetBuffer(msclr.interop.details.char_buffer* self)
		{
			return (sbyte*)(*(void**)self);
		}

		/// <summary>
		/// Hands ownership of the memory to the caller, who must then free it. Zeroing the slot
		/// keeps Destroy from freeing it a second time.
		/// </summary>
		internal unsafe static sbyte* ReleaseBuffer(msclr.interop.details.char_buffer* self)
		{
			void* buffer = *(void**)self;
			*(long*)self = 0L;
			return (sbyte*)buffer;
		}

		internal unsafe static ReaderPrivateData2Root* Construct(ReaderPrivateData2Root* self, ReaderPrivateData2 t)
		{
			// A normal, unpinned GCHandle keeps t reachable for as long as native code holds the
			// pointer. The object may move, but the handle value stays valid until Destroy frees
			// it.
			System.IntPtr handlePointer = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(t);
			*(void**)self = handlePointer.ToPointer();
			return self;
		}

		[SecurityCritical]
		[DebuggerStepThrough]
		internal unsafe static void Destroy(ReaderPrivateData2Root* self)
		{
			// Frees the handle and then zeroes the slot. As a result, a later Target sees a zero
			// handle and fails instead of reading a freed one.
			System.IntPtr handlePointer = new System.IntPtr(*(void**)self);
			System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)handlePointer;
			handle.Free();
			*(long*)self = 0L;
		}

		[SecuritySafeCritical]
		internal unsafe static ReaderPrivateData2 Target(ReaderPrivateData2Root* self)
		{
			System.IntPtr handlePointer = new System.IntPtr(*(void**)self);
			System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)handlePointer;
			// The cast throws if the handle targets an object of another type, so the root must
			// have been built by Construct with a ReaderPrivateData2.
			return (ReaderPrivateData2)handle.Target;
		}

		internal unsafe static byte* ElementAt(std.byte_vector* self, ulong _Pos)
		{
			// The first slot is the vector's data start. _Pos is added without checking it against
			// the size, so the caller must keep it in range.
			return *(byte**)self + _Pos;
		}

		[SpecialName]
		internal unsafe static std.ct* Copy(std.ct* self, std.ct* other)
		{
			return self;
		}

		/// <summary>
		/// Keeps no allocator state, so the allocator argument is ignored and nothing is
		/// initialized.
		/// </summary>
		internal unsafe static std.db* Construct(std.db* self, std.wchar_allocator* _Al)
		{
			return self;
		}

		internal unsafe static void Destroy(std.db* self)
		{
		}

		[SpecialName]
		internal unsafe static std.wchar_allocator* Copy(std.wchar_allocator* self, std.wchar_allocator* other)
		{
			return self;
		}

		internal unsafe static void Destroy(std.de* self)
		{
		}

		internal unsafe static std.byte_allocator* Construct(std.byte_allocator* self)
		{
			return self;
		}

		[SpecialName]
		internal unsafe static std.byte_allocator* Copy(std.byte_allocator* self, std.byte_allocator* other)
		{
			return self;
		}

		/// <summary>
		/// The element count is not used. The memory goes back through delete, so it must have come
		/// from the matching new.
		/// </summary>
		internal unsafe static void Deallocate(std.wchar_allocator* self, char* _Ptr, ulong count)
		{
			delete(_Ptr);
		}

		internal unsafe static std.byte_vector_iterator* Begin(std.byte_vector* self, std.byte_vector_iterator* result)
		{
			*(long*)result = *(long*)self;
			return result;
		}

		internal unsafe static void DestroyRange(std.byte_vector* self, byte* _First, byte* _Last)
		{
		}

		internal unsafe static void Deallocate(std.byte_allocator* self, byte* _Ptr, ulong count)
		{
			delete(_Ptr);
		}

		/// <summary>
		/// Fixed upper bound on the string length. It does not depend on the string's contents.
		/// </summary>
		internal unsafe static ulong MaxSize(std.wstring* self)
		{
			return long.MaxValue - 1;
		}

		internal unsafe static ulong MaxSize(std.byte_vector* self)
		{
			// Byte vectors report the largest possible ulong as their limit, and the allocator
			// overload below does the same.
			return ulong.MaxValue;
		}

		internal unsafe static std.byte_vector_iterator* Construct(std.byte_vector_iterator* self, byte* _Parg, std._Container_base0* _Pvector)
		{
			*(byte**)self = _Parg;
			return self;
		}

		internal unsafe static std.byte_vector_iterator* Advance(std.byte_vector_iterator* self, long _Off)
		{
			*(long*)self = *(long*)self + _Off;
			return self;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal unsafe static bool NotEqual(std.byte_vector_const_iterator* self, std.byte_vector_const_iterator* _Right)
		{
			// Compares the raw addresses only. Iterators from different vectors compare as unequal
			// unless they point at the same byte.
			return *(long*)self != *(long*)_Right;
		}

		internal unsafe static ulong MaxSize(std.wchar_allocator* self)
		{
			return long.MaxValue;
		}

		internal unsafe static ulong MaxSize(std.byte_allocator* self)
		{
			return ulong.MaxValue;
		}

		internal unsafe static std.byte_vector_const_iterator* Construct(std.byte_vector_const_iterator* self, byte* _Parg, std._Container_base0* _Pvector)
		{
			*(byte**)self = _Parg;
			return self;
		}

		internal unsafe static std.byte_vector_const_iterator* Advance(std.byte_vector_const_iterator* self, long _Off)
		{
			*(long*)self = *(long*)self + _Off;
			return self;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal unsafe static bool Equal(std.byte_vector_const_iterator* self, std.byte_vector_const_iterator* _Right)
		{
			return *(long*)self == *(long*)_Right;
		}

		internal unsafe static void CheckCompatible(std.byte_vector_const_iterator* self, std.byte_vector_const_iterator* other)
		{
		}

		internal unsafe static int FormatInteger(int _Value, DigitBuffer* _Dest, int _Radix)
		{
			// 33 bytes holds the longest result, 32 binary digits plus the terminating null, so
			// _Dest must have at least that much room.
			return _itoa_s(_Value, (sbyte*)_Dest, 33uL, _Radix);
		}

		internal unsafe static void DestroyRange(byte* _First, byte* _Last, std.byte_allocator* _Al)
		{
		}

		internal unsafe static std.byte_vector* Assign(std.byte_vector* self, std.byte_vector* _Right)
		{
			// All the work is done by CopyAssign; self is returned so assignments can chain.
			CopyAssign(self, _Right);
			return self;
		}

		internal unsafe static std.byte_allocator* GetAllocator(std.byte_vector* self, std.byte_allocator* result)
		{
			// Writes nothing into result and returns it as passed.
			return result;
		}

		internal unsafe static byte* Dereference(std.byte_vector_iterator* self)
		{
			return *(byte**)self;
		}

		internal unsafe static std.byte_vector_iterator* Increment(std.byte_vector_iterator* self)
		{
			*(long*)self = *(long*)self + 1L;
			return self;
		}

		internal unsafe static void OrphanRange(std.byte_vector* self, byte* first, byte* last)
		{
		}

		internal unsafe static byte* Dereference(std.byte_vector_const_iterator* self)
		{
			return *(byte**)self;
		}

		internal unsafe static std.byte_vector_const_iterator* Increment(std.byte_vector_const_iterator* self)
		{
			*(long*)self = *(long*)self + 1L;
			return self;
		}

		/// <summary>
		/// Returns null whatever pointer is passed. Only the argument's type matters to callers.
		/// </summary>
		internal unsafe static byte* NullOfType(byte* pointer)
		{
			return null;
		}

		internal unsafe static std._Scalar_ptr_iterator_tag PointerCategory(byte* first, byte* last)
		{
			return default(std._Scalar_ptr_iterator_tag);
		}

		internal unsafe static void DestroyRange(byte* _First, byte* _Last, std.byte_allocator* _Al, std._Scalar_ptr_iterator_tag category)
		{
		}

		/// <summary>
		/// Returns true for any two byte allocators. AllocatorsNotEqual below returns false for any
		/// pair, so the two always agree.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		internal unsafe static bool AllocatorsEqual(std.byte_allocator* left, std.byte_allocator* right)
		{
			return true;
		}

		internal unsafe static void Swap(byte** _Left, byte** _Right)
		{
			// Plain three-step exchange through a temporary, so the two pointers can safely refer
			// to the same slot.
			byte* held = *_Left;
			*_Left = *_Right;
			*_Right = held;
		}

		internal unsafe static std.byte_vector* Move(std.byte_vector* _Arg)
		{
			return _Arg;
		}

		internal unsafe static std.byte_vector* Forward(std.byte_vector* _Arg)
		{
			return _Arg;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal unsafe static bool AllocatorsNotEqual(std.byte_allocator* _Left, std.byte_allocator* _Right)
		{
			return false;
		}

		internal unsafe static byte* Forward(byte* _Arg)
		{
			return _Arg;
		}

		internal unsafe static byte* Move(byte* _Val)
		{
			return _Val;
		}

		/// <summary>
		/// Copies one byte into _Pdest. A null destination is skipped but still counts as
		/// constructed.
		/// </summary>
		internal unsafe static void ConstructValue(std.byte_allocator* _Alval, byte* _Pdest, byte* _Src)
		{
			byte* place = _Pdest;
			bool constructed = false;
			try
			{
				if (_Pdest != null)
				{
					*_Pdest = *_Src;
				}
				constructed = true;
			}
			finally
			{
				// Placement delete runs only if the copy did not finish, and since that delete is
				// empty, a failed copy releases nothing.
				if (!constructed)
				{
					delete(place, _Pdest);
				}
			}
		}

		/// <summary>
		/// Same steps as ConstructValue: one byte is copied unless _Ptr is null, and the empty
		/// placement delete runs only if that copy did not finish.
		/// </summary>
		internal unsafe static void ConstructElement(std.byte_allocator* self, byte* _Ptr, byte* _Val)
		{
			byte* place = _Ptr;
			bool constructed = false;
			try
			{
				if (_Ptr != null)
				{
					*_Ptr = *_Val;
				}
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					delete(place, _Ptr);
				}
			}
		}

		internal unsafe static byte** Forward(byte** _Arg)
		{
			return _Arg;
		}

		/// <summary>
		/// Same rule as Reader2InterruptCallback, but ctx must come from Construct(ReaderPrivateDataRoot*, ...).
		/// Returns 1 to abort once elapsed exceeds Timeout or Abort is true. Elapsed equal to
		/// Timeout still continues.
		/// </summary>
		internal unsafe static int ReaderInterruptCallback(void* ctx)
		{
			int timeout;
			ref long lastPacket = ref Target((ReaderPrivateDataRoot*)ctx).LastPacket;
			// The unsigned tick count is widened to long before LastPacket is subtracted. Example:
			// tick 20500 with LastPacket 20000 gives 500, so with Timeout 1000 and Abort false the
			// call returns 0.
			long elapsed = (long)GetTickCount() - lastPacket;
			timeout = Target((ReaderPrivateDataRoot*)ctx).Timeout;
			bool abort = Target((ReaderPrivateDataRoot*)ctx).Abort;
			if (elapsed <= timeout && !abort)
			{
				return 0;
			}
			return 1;
		}

		/// <summary>
		/// Same flag rule: bit 0 frees the storage after Destroy(ReaderPrivateDataRoot*).
		/// </summary>
		internal unsafe static void* DeletingDestroy(ReaderPrivateDataRoot* self, uint flags)
		{
			// The handle is released first; the root's own storage is freed after that, and only
			// when bit 0 of flags is set.
			Destroy(self);
			if ((flags & 1u) != 0)
			{
				delete(self);
			}
			return self;
		}

		internal unsafe static ReaderPrivateDataRoot* Construct(ReaderPrivateDataRoot* self, ReaderPrivateData t)
		{
			// Same handle ownership as Construct(ReaderPrivateData2Root*, ...): t stays reachable until Destroy(ReaderPrivateDataRoot*)
			// frees the handle.
			System.IntPtr handlePointer = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(t);
			*(void**)self = handlePointer.ToPointer();
			return self;
		}

		[SecurityCritical]
		[DebuggerStepThrough]
		internal unsafe static void Destroy(ReaderPrivateDataRoot* self)
		{
			System.IntPtr handlePointer = new System.IntPtr(*(void**)self);
			System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)handlePointer;
			// Zeroing the slot after Free means a later Target call fails instead of reading a
			// freed handle.
			handle.Free();
			*(long*)self = 0L;
		}

		[SecuritySafeCritical]
		internal unsafe static ReaderPrivateData Target(ReaderPrivateDataRoot* self)
		{
			System.IntPtr handlePointer = new System.IntPtr(*(void**)self);
			System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)handlePointer;
			// Throws if the handle's object is not a ReaderPrivateData.
			return (ReaderPrivateData)handle.Target;
		}

		/// <summary>
		/// Same abort rule for writes; ctx must come from Construct(WriterPrivateDataRoot*, ...). Example: Timeout
		/// 3000 with elapsed 3000 returns 0, and elapsed 3001 returns 1.
		/// </summary>
		internal unsafe static int WriterInterruptCallback(void* ctx)
		{
			int timeout;
			ref long lastPacket = ref Target((WriterPrivateDataRoot*)ctx).LastPacket;
			// Same computation as the reader callbacks. Each Target call resolves the writer's
			// GCHandle again, so ctx must remain a live root for the whole call.
			long elapsed = (long)GetTickCount() - lastPacket;
			timeout = Target((WriterPrivateDataRoot*)ctx).Timeout;
			bool abort = Target((WriterPrivateDataRoot*)ctx).Abort;
			if (elapsed <= timeout && !abort)
			{
				return 0;
			}
			return 1;
		}

		internal unsafe static int ReportError(int errcode)
		{
			// calloc zeroes the 64 bytes, so the message stays null-terminated even if av_strerror
			// writes nothing. The text is freed without being used, and the result is -1 for any
			// errcode.
			sbyte* message = (sbyte*)calloc(64uL, 1uL);
			av_strerror(errcode, message, 64uL);
			FreeMemory(message);
			return -1;
		}

		/// <summary>
		/// Same flag rule: bit 0 frees the storage after Destroy(WriterPrivateDataRoot*).
		/// </summary>
		internal unsafe static void* DeletingDestroy(WriterPrivateDataRoot* self, uint flags)
		{
			Destroy(self);
			if ((flags & 1u) != 0)
			{
				delete(self);
			}
			return self;
		}

		internal unsafe static WriterPrivateDataRoot* Construct(WriterPrivateDataRoot* self, WriterPrivateData t)
		{
			// Same handle ownership as Construct(ReaderPrivateData2Root*, ...): t stays reachable until Destroy(WriterPrivateDataRoot*)
			// frees the handle.
			System.IntPtr handlePointer = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(t);
			*(void**)self = handlePointer.ToPointer();
			return self;
		}

		[SecurityCritical]
		[DebuggerStepThrough]
		internal unsafe static void Destroy(WriterPrivateDataRoot* self)
		{
			System.IntPtr handlePointer = new System.IntPtr(*(void**)self);
			System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)handlePointer;
			// Frees the writer's handle and zeroes the slot, so DeletingDestroy and any later
			// Target see an empty root.
			handle.Free();
			*(long*)self = 0L;
		}

		[SecuritySafeCritical]
		internal unsafe static WriterPrivateData Target(WriterPrivateDataRoot* self)
		{
			System.IntPtr handlePointer = new System.IntPtr(*(void**)self);
			System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)handlePointer;
			// Throws if the handle's object is not a WriterPrivateData.
			return (WriterPrivateData)handle.Target;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool IsDllMainReasonSet()
		{
			// uint.MaxValue means no DllMain reason has been recorded.
			return __native_dllmain_reason != uint.MaxValue;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool IsDllMainAttach()
		{
			// 1 is the Windows process-attach reason.
			return __native_dllmain_reason == 1;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool IsDllMainDetach()
		{
			// 0 is the Windows process-detach reason.
			return __native_dllmain_reason == 0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool IsVcclritReasonSet()
		{
			// uint.MaxValue again means no reason has been recorded.
			return __native_vcclrit_reason != uint.MaxValue;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool IsInitializationAllowed()
		{
			// Initialization is refused only while a process attach or detach is recorded and no
			// vcclrit reason is set. Example: reason 2 with no vcclrit reason passes the final
			// test and returns true, while reason 1 returns false.
			if (__native_dllmain_reason == uint.MaxValue)
			{
				return true;
			}
			if (__native_vcclrit_reason != uint.MaxValue)
			{
				return true;
			}
			return __native_dllmain_reason != 1 && __native_dllmain_reason != 0;
		}

		internal static void ThrowNestedModuleLoadException(System.Exception innerException, System.Exception nestedException)
		{
			// Keeps both the original load failure and the one raised during cleanup, so neither
			// is lost.
			throw new CrtImplementationDetails.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
		}

		internal static void ThrowModuleLoadException(string errorMessage)
		{
			throw new CrtImplementationDetails.ModuleLoadException(errorMessage);
		}

		internal static void ThrowModuleLoadException(string errorMessage, System.Exception innerException)
		{
			throw new CrtImplementationDetails.ModuleLoadException(errorMessage, innerException);
		}

		internal static void RegisterUnloadHandler(System.EventHandler handler)
		{
			// The handler is added to the shared uninitializer. InitializeUninitializer uses this
			// method to hook DomainUnload.
			CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
		}

		[SecuritySafeCritical]
		internal unsafe static int KeepAliveCallback(void* cookie)
		{
			// The call works on a boxed constant and affects no state, so this callback always
			// returns 0.
			System.GC.KeepAlive(int.MaxValue);
			return 0;
		}

		[SecuritySafeCritical]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool IsNativeStartupPending()
		{
			// Pending means the per-process stage exists but has not started, or the native stage
			// exists, has not started and its state is still __uninitialized. ExitCallback resets
			// that state so that this can report pending again.
			return (HasPerProcess() && !PerProcessStarted) || (HasNative() && !NativeStarted && __native_startup_state == __enative_startup_state.__uninitialized);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool GetStartupFlag()
		{
			return DefaultDomainStarted;
		}

		internal static void ResetInitialized()
		{
			// These resets write only their own field and touch no other state.
			Initialized = 0;
		}

		internal static void ResetUninitialized()
		{
			Uninitialized = 0;
		}

		internal static void ResetDomainFlag()
		{
			DomainFlag = false;
		}

		internal static void ResetFirstProgressState()
		{
			FirstProgressState = CrtImplementationDetails.Progress.State.None;
		}

		internal static void ResetThirdProgressState()
		{
			ThirdProgressState = CrtImplementationDetails.Progress.State.None;
		}

		internal static void ResetFourthProgressState()
		{
			FourthProgressState = CrtImplementationDetails.Progress.State.None;
		}

		internal static void ResetSecondProgressState()
		{
			SecondProgressState = CrtImplementationDetails.Progress.State.None;
		}

		[SecurityCritical]
		internal unsafe static void InitializeDefaultAppDomain(CrtImplementationDetails.LanguageSupport* self)
		{
			// The message is recorded before StartDefaultDomain runs. If that call throws,
			// Initialize reads this message and so reports the failing stage.
			Assign((StringRoot*)self, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
			StartDefaultDomain();
		}

		[DebuggerStepThrough]
		[SecurityCritical]
		internal unsafe static void InitializeUninitializer(CrtImplementationDetails.LanguageSupport* self)
		{
			// Sets the registration-stage failure message first, then hooks DomainUnload into the
			// unload events.
			Assign((StringRoot*)self, "The C++ module failed to load during registration for the unload events.\n");
			RegisterUnloadHandler(DomainUnload);
		}

		[SecurityCritical]
		internal static void RunAppExitCallbacks()
		{
			_app_exit_callback();
		}

		[SecurityCritical]
		internal unsafe static int ExitCallback(void* cookie)
		{
			// The steps run in this order: exit callbacks first, then the per-process flag is
			// cleared, then _cexit runs if it is pending, and NativeStarted is cleared last.
			// Always returns 0.
			_exit_callback();
			PerProcessStarted = false;
			if (CexitPending)
			{
				_cexit();
				// Setting the state back to __uninitialized lets a later native startup be
				// detected as pending.
				__native_startup_state = __enative_startup_state.__uninitialized;
				CexitPending = false;
			}
			NativeStarted = false;
			return 0;
		}

		[SecurityCritical]
		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
		[PrePrepareMethod]
		internal static void DomainUnload(object source, System.EventArgs arguments)
		{
			// Runs only after initialization. Interlocked.Exchange makes sure only the first
			// caller that sees 0 continues, so a repeated unload is ignored.
			if (Initialized != 0 && System.Threading.Interlocked.Exchange(ref Uninitialized, 1) == 0)
			{
				// App exit callbacks run for every instance, but the default domain is torn down
				// only by the last one. Example: with InstanceCount 2 the count drops to 1 and
				// teardown is skipped; the next unload drops it to 0 and tears it down.
				bool lastReference = System.Threading.Interlocked.Decrement(ref InstanceCount) == 0;
				RunAppExitCallbacks();
				if (lastReference)
				{
					UninitializeDefaultDomain();
				}
			}
		}

		[SecurityCritical]
		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
		[DebuggerStepThrough]
		internal unsafe static void CleanupAfterLoadFailure(CrtImplementationDetails.LanguageSupport* self, System.Exception innerException)
		{
			try
			{
				// Mirrors DomainUnload so that a failed load does not leave InstanceCount raised.
				bool lastReference = System.Threading.Interlocked.Decrement(ref InstanceCount) == 0;
				RunAppExitCallbacks();
				if (lastReference)
				{
					UninitializeDefaultDomain();
				}
			}
			catch (System.Exception nestedException)
			{
				// An error raised during cleanup is wrapped together with the original load
				// failure. The catch-all below covers throws that are not System.Exception and
				// passes null for the nested part.
				ThrowNestedModuleLoadException(innerException, nestedException);
			}
			catch
			{
				ThrowNestedModuleLoadException(innerException, null);
			}
		}

		[SecurityCritical]
		internal unsafe static CrtImplementationDetails.LanguageSupport* Construct(CrtImplementationDetails.LanguageSupport* self)
		{
			// The LanguageSupport storage begins with a StringRoot, which holds the current
			// failure message.
			Construct((StringRoot*)self);
			return self;
		}

		[SecurityCritical]
		internal unsafe static void Destroy(CrtImplementationDetails.LanguageSupport* self)
		{
			// Frees the message handle held in the leading StringRoot.
			Destroy((StringRoot*)self);
		}

		[SecurityCritical]
		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
		[DebuggerStepThrough]
		internal unsafe static void Initialize(CrtImplementationDetails.LanguageSupport* self)
		{
			bool incremented = false;
			// The constrained region keeps the increment in the finally block from being
			// interrupted. This lets incremented record reliably whether cleanup must undo the
			// count.
			System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				Assign((StringRoot*)self, "The C++ module failed to load.\n");
				System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
				try
				{
				}
				finally
				{
					System.Threading.Interlocked.Increment(ref InstanceCount);
					incremented = true;
				}
				// Each stage replaces the message in self before it does its work, so a failure
				// reports the last message assigned.
				InitializeStages(self);
			}
			catch (System.Exception ex)
			{
				// Cleanup decrements InstanceCount only if the increment happened. If cleanup
				// itself throws, that nested exception replaces the ModuleLoadException below.
				if (incremented)
				{
					CleanupAfterLoadFailure(self, ex);
				}
				ThrowModuleLoadException(Target((StringRoot*)self), ex);
			}
			catch
			{
				if (incremented)
				{
					CleanupAfterLoadFailure(self, null);
				}
				ThrowModuleLoadException(Target((StringRoot*)self), null);
			}
		}

		[SecuritySafeCritical]
		[DebuggerStepThrough]
		internal unsafe static StringRoot* Construct(StringRoot* self)
		{
			// A handle with a null target is allocated, so Assign can later set a string without
			// allocating again, and Target returns null until then.
			System.IntPtr handlePointer = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
			*(void**)self = handlePointer.ToPointer();
			return self;
		}

		[SecurityCritical]
		[DebuggerStepThrough]
		internal unsafe static void Destroy(StringRoot* self)
		{
			System.IntPtr handlePointer = new System.IntPtr(*(void**)self);
			System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)handlePointer;
			handle.Free();
			*(long*)self = 0L;
		}

		[DebuggerStepThrough]
		[SecurityCritical]
		internal unsafe static StringRoot* Assign(StringRoot* self, string t)
		{
			System.IntPtr handlePointer = new System.IntPtr(*(void**)self);
			System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)handlePointer;
			// Replaces the target in place. The handle value stored in the root does not change.
			handle.Target = t;
			return self;
		}

		[SecuritySafeCritical]
		internal unsafe static string Target(StringRoot* self)
		{
			System.IntPtr handlePointer = new System.IntPtr(*(void**)self);
			System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)handlePointer;
			return (string)handle.Target;
		}

		[SecurityCritical]
		[DebuggerStepThrough]
		internal unsafe static System.ValueType GetLockHandleValue()
		{
			// When LockHandle is null, null is returned instead of a default GCHandle.
			if (LockHandle != null)
			{
				System.IntPtr handlePointer = new System.IntPtr(LockHandle);
				return System.Runtime.InteropServices.GCHandle.FromIntPtr(handlePointer);
			}
			return null;
		}

		[DebuggerStepThrough]
		[SecurityCritical]
		internal unsafe static void SetLockObject(object value)
		{
			// Clears LockHandle before value is passed to AllocateLockHandle.
			LockHandle = null;
			AllocateLockHandle(value);
		}

		[SecuritySafeCritical]
		[DebuggerStepThrough]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool HasLockObject()
		{
			return GetLockObject() != null;
		}

		[DebuggerStepThrough]
		[SecurityCritical]
		internal static void AddLockReference()
		{
			// The first reference creates the lock object and resets the count. Example: a first
			// call leaves LockCount at 1, and a second call raises it to 2.
			if (!HasLockObject())
			{
				SetLockObject(new object());
				LockCount = 0;
			}
			LockCount++;
		}

		[SecurityCritical]
		[DebuggerStepThrough]
		internal static void RemoveLockReference()
		{
			// Example: a count of 2 drops to 1 and the lock is kept; a count of 1 drops to 0 and
			// the handle is freed.
			LockCount--;
			if (LockCount == 0)
			{
				FreeLockHandle();
			}
		}

		[DebuggerStepThrough]
		[SecurityCritical]
		internal static void EnterLock()
		{
			// Blocks until the monitor is held. ExitLock must later be called on the same thread,
			// since Monitor requires that.
			System.Threading.Monitor.Enter(GetLockObject());
		}

		[SecurityCritical]
		[DebuggerStepThrough]
		internal static void ExitLock()
		{
			System.Threading.Monitor.Exit(GetLockObject());
		}

		[DebuggerStepThrough]
		[SecurityCritical]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool TryEnterLock()
		{
			// Returns false at once when no lock object exists. Otherwise it blocks inside
			// EnterLock and returns true.
			bool entered = false;
			if (HasLockObject())
			{
				EnterLock();
				entered = true;
			}
			return entered;
		}

		[SecurityCritical]
		[DebuggerStepThrough]
		[return: MarshalAs(UnmanagedType.U1)]
		internal static bool TryExitLock()
		{
			// Exits only when a lock object exists and reports whether it did.
			bool exited = false;
			if (HasLockObject())
			{
				ExitLock();
				exited = true;
			}
			return exited;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		[DebuggerStepThrough]
		[SecurityCritical]
		internal static bool AcquireLock()
		{
			AddLockReference();
			// This reports whether a lock object exists after the reference was added. The
			// _initatexit methods allocate their tables only when it is true.
			return HasLockObject();
		}

		[SecurityCritical]
		[DebuggerStepThrough]
		internal static void ReleaseLock()
		{
			// Each AcquireLock must be matched by one ReleaseLock, or LockCount never reaches 0
			// and the handle is never freed.
			RemoveLockReference();
		}

		[SecurityCritical]
		[DebuggerStepThrough]
		internal unsafe static int _initatexit_m()
		{
			int result = 0;
			if (AcquireLock())
			{
				// AllocHGlobal throws OutOfMemoryException on failure and does not zero the 256
				// bytes. That is acceptable because end starts equal to begin, so no entry is read
				// before it is written.
				System.IntPtr table = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
				__onexitbegin_m = EncodePointer(table.ToPointer());
				__onexitend_m = __onexitbegin_m;
				__exit_list_size_m = 32uL;
				result = 1;
			}
			// Returns 1 only when the table was set up, and 0 when no lock object was available.
			return result;
		}

		[DebuggerStepThrough]
		[SecurityCritical]
		internal unsafe static int _initatexit_app_domain()
		{
			// Unlike _initatexit_m, this returns 1 even when no lock object exists and the table
			// is left unset.
			if (AcquireLock())
			{
				System.IntPtr table = System.Runtime.InteropServices.Marshal.AllocHGlobal(256);
				__onexitbegin_app_domain = EncodePointer(table.ToPointer());
				__onexitend_app_domain = __onexitbegin_app_domain;
				__exit_list_size_app_domain = 32uL;
			}
			return 1;
		}

		[DebuggerStepThrough]
		internal static System.ModuleHandle CurrentModuleHandle()
		{
			// Tokens are resolved against this module, so CrtImplementationDetails.ThisModule must be defined in the same
			// module as the methods being resolved.
			return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
		}

		[SecurityCritical]
		[DebuggerStepThrough]
		internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
		{
			System.ModuleHandle moduleHandle = CurrentModuleHandle();
			// The pointer value is taken as a metadata token of this module, truncated to 32 bits,
			// and resolved to a method's native entry point. Only tokens from the module that
			// defines CrtImplementationDetails.ThisModule resolve correctly.
			System.RuntimeMethodHandle methodHandle = moduleHandle.ResolveMethodHandle((int)methodToken);
			// The resolved handle yields the method's native entry point, which is returned as a
			// function pointer that returns void*.
			System.IntPtr functionPointer = methodHandle.GetFunctionPointer();
			return (delegate*<void*>)functionPointer.ToPointer();
		}
	}
}
