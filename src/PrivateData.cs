namespace talraNia.Video.FFMPEG
{
	/// <summary>
	/// What the reader's interrupt callback reads. LastPacket is the tick of the last packet,
	/// Timeout is in milliseconds, and Abort stops the blocking I/O at the next poll.
	/// </summary>
	internal class ReaderPrivateData
	{
		internal long LastPacket;

		internal int Timeout;

		internal bool Abort;
	}

	/// <summary>
	/// The same fields, for the second reader's interrupt callback.
	/// </summary>
	internal class ReaderPrivateData2
	{
		internal long LastPacket;

		internal int Timeout;

		internal bool Abort;
	}

	/// <summary>
	/// The same fields, for the writer's interrupt callback.
	/// </summary>
	internal class WriterPrivateData
	{
		internal long LastPacket;

		internal int Timeout;

		internal bool Abort;
	}
}
