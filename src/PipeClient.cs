using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Windows.Forms;
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0"), DebuggerNonUserCode]
internal sealed class ResourceAccessor
{
	private static ResourceManager resourceManager;

	private static CultureInfo resourceCulture;

	internal ResourceAccessor()
	{
	}

	internal static ResourceManager GetResourceManager()
	{
		if (object.ReferenceEquals(resourceManager, null))
		{
			ResourceManager manager = new ResourceManager(StringDecoder.DecodeString(314266593), typeof(ResourceAccessor).Assembly);
			resourceManager = manager;
		}
		return resourceManager;
	}

	internal static CultureInfo GetResourceCulture()
	{
		return resourceCulture;
	}

	internal static void SetResourceCulture(CultureInfo culture)
	{
		resourceCulture = culture;
	}
}
internal static class StringDecoder
{
	private static BinaryReader reader;

	private static byte[] keyBytes;

	private static short keyLength;

	private static int state;

	private static byte[] publicKeyToken;

	private static int seed;

	private static readonly Dictionary<int, string> Cache = new Dictionary<int, string>(120);

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static string DecodeString(int id)
	{
		lock (Cache)
		{
			string item;
			int seedValue;
			int position;
			byte[] key;
			int flags;
			while (true)
			{
				if (Cache.TryGetValue(id, out item))
				{
					return item;
				}
				if (reader == null)
				{
					Assembly executingAssembly = Assembly.GetExecutingAssembly();
					state = 1610370;
					Stream manifestResourceStream = executingAssembly.GetManifestResourceStream("\u2004\u2004\u2005\u2004\u2001\u2007\u2009\u2008\u2008\u200B\u2002\u2000\u2008");
					int depth = 1;
					StackTrace stackTrace = new StackTrace(depth, false);
					state ^= 6470 | depth;
					depth--;
					StackFrame frame = stackTrace.GetFrame(depth);
					MethodBase method = (object.ReferenceEquals(frame, null) ? null : frame.GetMethod());
					state ^= depth + 128;
					Type declaringType = (object.ReferenceEquals(method, null) ? null : method.DeclaringType);
					if (object.ReferenceEquals(frame, null))
					{
						state ^= 219315;
					}
					bool flag = object.ReferenceEquals(declaringType, typeof(RuntimeMethodHandle));
					state ^= 160;
					if (!flag)
					{
						flag = object.ReferenceEquals(declaringType, null);
						if (flag)
						{
							state ^= 219283;
						}
					}
					if (flag == !object.ReferenceEquals(stackTrace, null))
					{
						state ^= 32;
					}
					state ^= 6502 | depth + 1;
					reader = new BinaryReader(manifestResourceStream);
					short keyHeader = (short)(reader.ReadInt16() ^ (short)-966);
					if (keyHeader == 0)
					{
						keyLength = (short)(reader.ReadInt16() ^ (short)-28575);
					}
					else
					{
						keyBytes = reader.ReadBytes(keyHeader);
					}
					AssemblyName assemblyName;
					try
					{
						assemblyName = executingAssembly.GetName();
					}
					catch
					{
						assemblyName = new AssemblyName(executingAssembly.FullName);
					}
					publicKeyToken = assemblyName.GetPublicKeyToken();
					if (!object.ReferenceEquals(publicKeyToken, null) && publicKeyToken.Length == 0)
					{
						publicKeyToken = null;
					}
					seedValue = -1264944359;
					long assemblyKey = IntegrityGuard.ComputeAssemblyKey();
					seedValue ^= (int)(uint)assemblyKey;
					seedValue ^= -1620429464;
					seed = seedValue;
					state = (state & 268435314 ^ 6788);
				}
				else
				{
					seedValue = seed;
				}
				position = id ^ -933349720 ^ seedValue;
				reader.BaseStream.Position = (long)position;
				if (keyBytes != null)
				{
					key = keyBytes;
				}
				else
				{
					short length;
					if (keyLength == -1)
					{
						length = ((short)(reader.ReadInt16() ^ 16377 ^ position));
					}
					else
					{
						length = keyLength;
					}
					if (length == 0)
					{
						key = null;
					}
					else
					{
						key = reader.ReadBytes(length);
						for (int i = 0; i != key.Length; i++)
						{
							key[i] ^= (byte)(seed >> ((i & 3) << 3));
						}
					}
				}
				flags = reader.ReadInt32() ^ position ^ 391182550 ^ seedValue;
				if (flags != -2)
				{
					break;
				}
				byte[] redirect = reader.ReadBytes(4);
				int redirectKey = 391182550 ^ seedValue;
				id = ((int)redirect[2] | (int)redirect[3] << 16 | (int)redirect[0] << 8 | (int)redirect[1] << 24) ^ -redirectKey;
			}
			bool singleByteChars = (flags & -2147483648) != 0;
			bool compressed = (flags & 1073741824) != 0;
			bool transient = (flags & 536870912) != 0;
			flags &= 536870911;
			byte[] decrypted = StreamCipher.ApplyCipher(key, reader.ReadBytes(flags));
			if (!object.ReferenceEquals(publicKeyToken, null) != !(state == 1607814))
			{
				for (int j = 0; j < flags; j++)
				{
					byte b = publicKeyToken[j & 7];
					b = (byte)((int)b << 3 | b >> 5);
					decrypted[j] ^= b;
				}
			}
			int check = state - 12;
			byte[] content;
			int contentLength;
			if (!compressed)
			{
				content = decrypted;
				contentLength = flags;
			}
			else
			{
				contentLength = ((int)decrypted[2] | (int)decrypted[0] << 16 | (int)decrypted[3] << 8 | (int)decrypted[1] << 24);
				content = new byte[contentLength];
				Decompress(decrypted, 4, content);
			}
			if (singleByteChars && check == 1607802)
			{
				char[] chars = new char[contentLength];
				for (int k = 0; k < contentLength; k++)
				{
					chars[k] = (char)content[k];
				}
				item = new string(chars);
			}
			else
			{
				item = Encoding.Unicode.GetString(content, 0, content.Length);
			}
			check += (127 + (check & 3) << 5);
			if (check != 1611930)
			{
				item = ((id + flags ^ 936568 ^ check & 1293).ToString("X"));
			}
			if (!transient)
			{
				item = String.Intern(item);
				Cache.Add(id, item);
				if (Cache.Count == 120)
				{
					reader.Close();
					reader = null;
					publicKeyToken = null;
					keyBytes = null;
				}
			}
			return item;
		}
	}

	private static void Decompress(byte[] input, int inputPos, byte[] output)
	{
		int outputPos = 0;
		int controlBits = 0;
		int mask = 128;
		int outputLength = output.Length;
		while (outputPos < outputLength)
		{
			mask <<= 1;
			if (mask == 256)
			{
				mask = 1;
				controlBits = (int)input[inputPos++];
			}
			if ((controlBits & mask) != 0)
			{
				int count = (int)(input[inputPos] >> 2) + 3;
				int distance = ((int)input[inputPos] << 8 | (int)input[inputPos + 1]) & 1023;
				inputPos += 2;
				int source = outputPos - distance;
				if (source < 0)
				{
					break;
				}
				while ((count = count - 1) >= 0 && outputPos < outputLength)
				{
					output[outputPos++] = output[source++];
				}
			}
			else
			{
				output[outputPos++] = input[inputPos++];
			}
		}
	}
}
internal class ChannelException : Exception
{
	internal ChannelException(string message) : base(message)
	{
	}
}
/// <summary>
/// Thrown when a payload is longer than the pipe's buffer.
/// </summary>
internal sealed class ReportLengthException : ChannelException
{
	internal ReportLengthException() : base("The payload is longer than the pipe's buffer.")
	{
	}
}
internal static class MathHelper
{
	internal static float Absolute(float value)
	{
		return Math.Abs(value);
	}

	internal static float ChooseWithinTolerance(float value, float target, float tolerance)
	{
		if (!(tolerance > MathHelper.Absolute(value - target)))
		{
			return value;
		}
		return target;
	}

	internal static float SelectIfNearlyEqual(float value, float target)
	{
		if (!(1.19209286E-07f * 4 > MathHelper.Absolute(value - target)))
		{
			return value;
		}
		return target;
	}

	internal static float Sine(float angle)
	{
		return (float)Math.Sin(angle);
	}

	internal static float Cosine(float angle)
	{
		return (float)Math.Cos(angle);
	}

	internal static float Tangent(float angle)
	{
		return (float)Math.Tan(angle);
	}

	internal static void Swap<T>(ref T to, ref T from)
	{
		T t = to;
		to = from;
		from = t;
	}
}
internal class PipeClient
{
	internal delegate void DataReceivedHandler(PipeClient sender, byte[] data, int reportLength);

	internal delegate void DisconnectedHandler(PipeClient sender);

	internal delegate void ConnectedHandler(PipeClient sender);

	private PipeClient.DataReceivedHandler dataReceived;

	private PipeClient.ConnectedHandler connected;

	private PipeClient.DisconnectedHandler disconnected;

	protected int BufferSize;

	protected Control SyncControl;

	protected string PipeName;

	protected PipeReportStream Connection;

	protected SafeFileHandle PipeHandle;

	protected Thread WorkerThread;

	internal PipeClient(string pipeName, int bufferSize, Control syncControl)
	{
		BufferSize = bufferSize + 4;
		PipeName = pipeName;
		SyncControl = syncControl;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	internal void AddDataReceived(PipeClient.DataReceivedHandler handler)
	{
		dataReceived += handler;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	internal void RemoveDataReceived(PipeClient.DataReceivedHandler handler)
	{
		dataReceived -= handler;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	internal void AddConnected(PipeClient.ConnectedHandler handler)
	{
		connected += handler;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	internal void RemoveConnected(PipeClient.ConnectedHandler handler)
	{
		connected -= handler;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	internal void AddDisconnected(PipeClient.DisconnectedHandler handler)
	{
		disconnected += handler;
	}

	[MethodImpl(MethodImplOptions.Synchronized)]
	internal void RemoveDisconnected(PipeClient.DisconnectedHandler handler)
	{
		disconnected -= handler;
	}

	~PipeClient()
	{
		this.Stop();
	}

	protected virtual void OnDataReceived(byte[] data, int length)
	{
		if (dataReceived != null)
		{
			if (object.ReferenceEquals(SyncControl, null))
			{
				dataReceived(this, data, length);
			}
			else
			{
				SyncControl.Invoke(new PipeClient.DataReceivedHandler(dataReceived), new object[]
				{
					this,
					data,
					length
				});
			}
		}
	}

	protected virtual void OnConnected()
	{
		if (connected != null)
		{
			if (object.ReferenceEquals(SyncControl, null))
			{
				connected(this);
			}
			else
			{
				SyncControl.Invoke(new PipeClient.ConnectedHandler(connected), new object[]
				{
					this
				});
			}
		}
	}

	protected virtual void OnDisconnected()
	{
		if (disconnected != null)
		{
			if (object.ReferenceEquals(SyncControl, null))
			{
				disconnected(this);
			}
			else
			{
				SyncControl.Invoke(new PipeClient.DisconnectedHandler(disconnected), new object[]
				{
					this
				});
			}
		}
	}

	protected void ReadLoop()
	{
		// This worker keeps its own handle and stream, since a Connect after Stop may put new ones
		// in the fields before this worker has finished.
		SafeFileHandle handle = PipeHandle;
		PipeReportStream connection = null;
		try
		{
			Connection = connection = new PipeReportStream(handle, BufferSize, true);
			this.OnConnected();
			try
			{
				while (true)
				{
					bool read;
					byte[] report;
					try
					{
						read = connection.ReadReport(out report);
					}
					catch
					{
						break;
					}
					if (!read)
					{
						break;
					}
					this.OnDataReceived(report, report.Length);
				}
			}
			finally
			{
				this.OnDisconnected();
			}
		}
		finally
		{
			connection.Shutdown();
			connection.Dispose();
			Interlocked.CompareExchange(ref Connection, null, connection);
			handle.Close();
			handle.Dispose();
			Interlocked.CompareExchange(ref PipeHandle, null, handle);
			Interlocked.CompareExchange(ref WorkerThread, null, Thread.CurrentThread);
		}
	}

	internal bool Stop()
	{
		if (this.IsConnected())
		{
			WorkerThread.Abort();
			WorkerThread = null;
			return true;
		}
		return false;
	}

	internal bool Connect(bool wait)
	{
		if (!this.IsConnected())
		{
			PipeHandle = NativeMethods.CreateFile(this.GetPipePath(), 3221225472u, 0u, IntPtr.Zero, 3u, 1073741824u, IntPtr.Zero);
			if (PipeHandle.IsInvalid)
			{
				PipeHandle.Dispose();
				PipeHandle = null;
				return false;
			}
			WorkerThread = new Thread(new ThreadStart(this.ReadLoop));
			WorkerThread.Start();
			if (wait)
			{
				while (!this.IsConnected() && WorkerThread != null)
				{
					Thread.Sleep(100);
				}
				return this.IsConnected();
			}
			return true;
		}
		return true;
	}

	internal virtual bool Send(byte[] data, int length)
	{
		if (!this.IsConnected())
		{
			return false;
		}
		if (length > this.GetBufferSize())
		{
			throw new ReportLengthException();
		}
		Array.Resize(ref data, length);
		return Connection.WriteReports(new byte[][]
		{
			data
		});
	}

	internal virtual bool SendString(string text)
	{
		byte[] bytes = new ASCIIEncoding().GetBytes(text);
		return this.Send(bytes, bytes.Length);
	}

	internal int GetBufferSize()
	{
		return BufferSize;
	}

	internal bool IsConnected()
	{
		return Connection != null && WorkerThread != null;
	}

	internal string GetPipeName()
	{
		return PipeName;
	}

	internal string GetPipePath()
	{
		if (!(PipeName.Substring(0, 1) == StringDecoder.DecodeString(314265980)))
		{
			return StringDecoder.DecodeString(314265924) + PipeName;
		}
		return PipeName;
	}
}
