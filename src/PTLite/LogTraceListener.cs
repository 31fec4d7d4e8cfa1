using System.Diagnostics;
using System.IO;

namespace PTLite
{
	/// <summary>
	/// Writes the trace to the app's log file; when the file passes its size limit it is moved to "*.old" and begun anew.
	/// </summary>
	public class LogTraceListener : TraceListener
	{
		readonly string _path;
		readonly long _maxBytes;
		StreamWriter _writer;

		public LogTraceListener(string path, long maxBytes)
		{
			_path = path;
			_maxBytes = maxBytes;
		}

		StreamWriter Writer
		{
			get
			{
				// The size is checked before each write, so the file can pass the limit by one
				// message. The writer is disposed and cleared before the copy, so a fresh file is
				// opened below.
				if (_writer != null && _writer.BaseStream.Length > _maxBytes)
				{
					_writer.Dispose();
					_writer = null;
					File.Copy(_path, _path + ".old", true);
					File.Delete(_path);
				}
				// Append keeps what is already logged. AutoFlush puts each message in the file at
				// once.
				return _writer ??= new StreamWriter(new FileStream(_path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true };
			}
		}

		public override void Write(string message)
		{
			lock (this)
				Writer.Write(message);
		}

		public override void WriteLine(string message)
		{
			lock (this)
				Writer.WriteLine(message);
		}

		public override void Close()
		{
			lock (this)
			{
				_writer?.Dispose();
				_writer = null;
			}
		}
	}
}
