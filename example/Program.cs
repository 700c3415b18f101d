using System;
using talraNia.Video.FFMPEG;

// What FFmpeg and a reader do with the library: the reader roots its private data and hands the
// root to FFmpeg, which polls the interrupt callback during blocking I/O; a failed FFmpeg call is
// reported through ReportError.
internal static class Program
{
	private unsafe static void Main()
	{
		ReaderPrivateData reader = new ReaderPrivateData { Timeout = 5000 };
		ReaderPrivateDataRoot root;
		Module1.Construct(&root, reader);

		reader.LastPacket = Module1.GetTickCount();
		Console.WriteLine("packet just read: ReaderInterruptCallback = " + Module1.ReaderInterruptCallback(&root));
		reader.Abort = true;
		Console.WriteLine("Abort set: ReaderInterruptCallback = " + Module1.ReaderInterruptCallback(&root));
		reader.Abort = false;
		reader.LastPacket = Module1.GetTickCount() - reader.Timeout - 1000L;
		Console.WriteLine("6000 ms since the last packet, Timeout 5000: ReaderInterruptCallback = " + Module1.ReaderInterruptCallback(&root));
		Module1.Destroy(&root);

		// AVERROR(ENOENT), as av_open_input fails on a missing file.
		Console.WriteLine("ReportError(-2) = " + Module1.ReportError(-2));
	}
}
