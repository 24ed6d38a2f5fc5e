/*
 * Manages a TCP client connection served by one reader thread and one sender thread. Send frames
 * each packet with a two-byte little-endian length, pads the body to a multiple of 16 bytes,
 * encrypts the body with Cipher when set or IndexCipher otherwise, and queues the writer; the
 * sender thread drains the queue onto the NetworkStream. The reader thread reads the prefix and
 * then the body, reverses the matching encryption, and passes a BinaryReader over the body to
 * PacketHandler.OnPacket. Stop can be reached from either thread, from application quit or from
 * errors, and IsRun makes it proceed once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Seltevel.NetPack;
using AlvoVel;
using UnityEngine;

namespace Seltevel
{
    public class ClientConnection
    {
        private const string TAG = nameof(ClientConnection);
        
        /// <summary>
        /// Raised at the end of Stop, after the socket has been closed.
        /// </summary>
        public event Action<ClientConnection> onStop;
        internal string AccessToken;
        public string UserId { get; set; }
        
        public Socket Socket;
        public NetworkStream Stream;
        
        public PacketHandler Handler;
        /// <summary>
        /// The master switch: both worker loops, Read and Send check it, and Stop returns early
        /// once it is false.
        /// </summary>
        public bool IsRun;
        /// <summary>
        /// Each worker sets its own flag when it starts and clears it on exit, and Stop(true) waits
        /// for both flags to clear.
        /// </summary>
        public bool IsRunSender;
        public bool IsRunReader;
        /// <summary>
        /// Send drops writers while this is false; it is set on connect and cleared by
        /// WaitForDisconnectFlush.
        /// </summary>
        public bool CanSend;
        public bool HasVersionPacket;
        
        /// <summary>
        /// When set, packet bodies go through it instead of IndexCipher, and the reader checks it
        /// again for each packet.
        /// </summary>
        public AesCipher Cipher;
        
        /// <summary>
        /// Scratch output for Cipher.Encrypt, reused across sends and grown when a packet does not
        /// fit; it is touched only under the m_WriterBuffers lock.
        /// </summary>
        private byte[] m_EncBuffer;
        
        private Thread m_ReadThread;
        private Thread m_SendThread;
        
        private ClientSetting settings;
        private PacketLogger m_PKL;
        
        /// <summary>
        /// The byte length of the size prefix in front of every packet body.
        /// </summary>
        public const int PacketSize = 2;

        /// <summary>
        /// The largest body size that a two-byte prefix can express.
        /// </summary>
        public const int PacketMaxSize = 0xFFFF;
        
        
        /// <summary>
        /// Begin-Loading state during the begin-client-transfering.
        /// </summary>
        public bool IsRoomLoading => RoomLoadingProgress != 100.0f;
        /// <summary>
        /// IsRoomLoading stays true until this is exactly 100, so 99.9 still counts as loading.
        /// </summary>
        public float RoomLoadingProgress { get; internal set; }
        public string RoomId { get; internal set; }
        
        public ClientConnection()
        {
            // ClientSetting.main is read at construction, so the settings component must exist
            // before any connection is created.
            settings = ClientSetting.main;

            m_PKL = new PacketLogger(this);
        }

        public async Task ConnectAsync(string host, int port)
        {
            SLog.Debug("Connect request " + host + ":" + port);
            
            // The socket is created for IPv4 only.
            Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            await Socket.ConnectAsync(host, port);
            Stream = new NetworkStream(Socket);
            
            // Handler, CanSend and IsRun are set before the threads start, because both loops and
            // Send depend on them.
            Handler = new PacketHandler(this);
            CanSend = true;
            IsRun = true;

            // Both flags start false, and each thread raises its own once it is running.
            IsRunReader = false;
            IsRunSender = false;
            m_ReadThread = new Thread(RunReader) { Name = "ReadThread" };
            m_ReadThread.Start();
            m_SendThread = new Thread(RunSender) { Name = "SendThread" };
            m_SendThread.Start();
                
            SLog.Info(TAG, "Started");

            // Stops without joining on application quit; each call to ConnectAsync registers one
            // more handler.
            UnityApplicationCallback.onApplicationQuit += () => Stop(false);
        }
        
        /// <summary>
        /// 실패시 결과만 받는 형태로 수행
        /// </summary>
        public async Task<bool> TryConnectAsync(string host, int port)
        {
            // Any exception from connecting is logged and becomes a false result instead of
            // propagating.
            try
            {
                await ConnectAsync(host, port);
                return true;
            }
            catch (Exception ex)
            {
                SLog.Error(TAG, ex);
                return false;
            }
        }

        public async Task Stop(bool joinThread = false)
        {
            try
            {
                // Only the first caller proceeds, and later calls from the other thread, from quit
                // or from error paths return immediately.
                if (!IsRun) return;
                IsRun = false;

                // The handler is told about the disconnect before the socket is closed.
                Handler.OnDisconnect();

                // Closing the socket unblocks a reader waiting in Stream.Read, which lets both
                // threads leave their loops.
                DisposeSocketInternal();

                if (joinThread)
                {
                    // Yields until both worker flags clear, then joins the threads on a pool
                    // thread so the caller's thread is not blocked by Join.
                    while (IsRunReader || IsRunSender)
                    {
                        Debug.Log("Wait for thread end");
                        await Task.Yield();
                    }

                    await Task.Run(() =>
                    {
                        Debug.Log("Join Read");
                        m_ReadThread.Join();
                        Debug.Log("Join Send");
                        m_SendThread.Join();
                    });
                }
                
                SLog.Info(TAG, "Stop");
                onStop?.Invoke(this);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Each close step swallows its own exception, so one failure does not skip the rest; the
        /// order is flush, dispose the stream, shut down, disconnect, dispose the socket.
        /// </summary>
        private void DisposeSocketInternal()
        {
            if (Stream != null)
            {
                try
                {
                    Stream.Flush();
                }
                catch { } // ignore
                
                try
                {
                    Stream.Dispose();
                }
                catch { } // ignore
            }
            
            if (Socket != null)
            {
                try
                {
                    Socket.Shutdown(SocketShutdown.Both);
                }
                catch { } //ignore
                
                try
                {
                    Socket.Disconnect(false);
                }
                catch { } //ignore
                
                try
                {
                    Socket.Dispose();
                }
                catch { } // ignore
            }
        }

        /// <summary>
        /// Queues a disconnect packet carrying msg and writes it out at once through FlushForce
        /// instead of waiting for the sender thread, then stops.
        /// </summary>
        public void Disconnect(string msg = "")
        {
            if (!IsRun) return;
            
            Send(C_DisconnectPacket.Take(msg));
            FlushForce();
        	Stop();
        }

        private void RunReader()
        {
            // The decrypt buffer matches the raw buffer's length, so a same-size decryption always
            // fits.
            var pktBuffer = new byte[settings.ClientReadBuffer];
            var decryptBuffer = new byte[pktBuffer.Length];
            
            int packetSize;
            int packetAllocSize;

            // inner-cipher 암호화와 transfer 암호 요구의 암호화 구분없이 해석/역직렬을 수행하기 위해서 MemoryStream 을 따로 통합관리하기 위함.(flip-flop)
            BinaryReader pktReader = new BinaryReader(new MemoryStream(pktBuffer), Encoding.UTF8, true);
            // Both readers wrap fixed buffers that are reused for every packet, and they leave
            // their MemoryStreams open when closed.
            BinaryReader decryptReader = new BinaryReader(new MemoryStream(decryptBuffer), Encoding.UTF8, true);
            // These point at whichever buffer and reader hold the plaintext of the current packet.
            byte[] pt = null;
            BinaryReader prp = null;
            try
            {
                IsRunReader = true;
                Handler.OnStartReader();
                
                while (IsRunReader && IsRun)
                {
                    // Blocks until both prefix bytes have arrived.
                    Read(pktBuffer, 0, PacketSize);
                    
                    // indexer based decryption.
                    IndexCipher.Decryption(pktBuffer, 0, PacketSize);
                    
                    // Example: prefix bytes 0x20 and 0x01 give 0x0120, which is 288 body bytes, so
                    // packetAllocSize is 290.
                    packetSize = GetPacketSize(pktBuffer);
                    packetAllocSize = packetSize + PacketSize;

                    // With the default 65535-byte buffer, bodies of up to 65532 bytes pass this
                    // check; anything larger stops the connection.
                    if (packetAllocSize >= pktBuffer.Length)
                    {
                        SLog.Error(TAG, $"CRITICAL: Not enough buffer size. please over. ({packetAllocSize} >= {decryptBuffer.Length})");
                        Stop();
                        break;
                    }
                    
                    // Inner cipher 구분에 따른 역직렬 분기
                    if (Cipher != null)
                    {
                        pt = decryptBuffer;
                        prp = decryptReader;
                    }
                    else
                    {
                        pt = pktBuffer;
                        prp = pktReader;
                    }

                    // Move Stream
                    prp.BaseStream.Seek(0, SeekOrigin.Begin);
                    // Cutting the length to the body size keeps the handler from reading past this
                    // packet into leftover bytes from an earlier, longer one.
                    prp.BaseStream.SetLength(packetSize);
                    
                    // The body always lands in the raw buffer, and decryption writes the plaintext
                    // into decryptBuffer.
                    Read(pktBuffer, 0, packetSize);

                    if (Cipher != null)
                    {
                        var size = Cipher.Decrypt(pktBuffer, 0, packetSize, ref decryptBuffer);
                        // A cipher that changes the length is a fatal stream error, and the outer
                        // catch ends the loop.
                        if (size != packetSize)
                        {
                            SLog.Error(TAG, $"Read:Invalid transfer packet size! {size} != {packetSize}");
                            throw new Exception("Unkown size error");
                        }
                    }
                    else
                    {
                        // indexer based decryption.
                        IndexCipher.Decryption(pktBuffer, 0, packetSize);
                    }
                    
                    try
                    {
                        pt.CloneArray();
                        if (pt[0] >= 16)
                        {
                            Debug.LogError("OUT!");
                        }

                        // The handler receives the reader positioned at 0, with a length equal to
                        // the body size.
                        Handler.OnPacket(prp);
                    }
                    catch (ClientDisconnectException x)
                    {
                        // A ClientDisconnectException from the handler sends a disconnect carrying
                        // its message and ends the loop.
                        Disconnect(x.Message);
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Any other handler error is logged, and the loop moves on to the next
                        // packet.
                        SLog.Exception(TAG, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors that arrive after a stop are filtered out, so a deliberate close is
                // neither reported nor answered with a disconnect packet.
                if (IsShowException(ex))
                {
                    SLog.Exception(TAG, ex);
                    Disconnect(ex.Message);
                }
            }
            finally
            {
                try { pktReader?.Close(); } catch {}
                try { decryptReader?.Close(); } catch {}
                
                IsRunReader = false;
                // Stop runs however the loop ended and returns at once if the connection is
                // already stopped.
                Stop();
            }
        }

        /// <summary>
        /// Loops until exactly size bytes arrive, because one Stream.Read may return fewer. A
        /// return of 0 or less means the peer closed, so it stops and throws. If IsRun turns false
        /// partway through, it returns with the buffer only partly filled.
        /// </summary>
        private void Read(byte[] buffer, int offset, int size)
        {
            int recv = 0, rd;
            while (IsRun && recv < size)
            {
                // Stream Read 사이즈의 임의조정은 단편화 일부를 발생시키는 현상을 일으킴.
                rd = Stream.Read(buffer, offset + recv, Math.Min(size - recv, 40960 /*표준 MSS 이하 사이즈로 Read 수행하여 성능 보장하도록 노력함.*/));
                recv += rd;

                if (rd <= 0)
                {
                    Stop();
                    throw new ApplicationException("Maybe has disconnect.");
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int GetPacketSize(byte[] buffer)
        {
            // The prefix is little-endian with buffer[0] as the low byte; for example, 0x10 and
            // 0x00 give 16.
            return (buffer[0] & 0xFF) | ((buffer[1] << 8) & 0xFF00);
        }

        private void RunSender()
        {
            try
            {
                IsRunSender = true;
                Handler.OnStartSender();
                
                while (IsRunSender && IsRun)
                {
                    // Count is read without the lock, so a writer enqueued during this check is
                    // picked up on a later pass; idle passes sleep 10 ms.
                    if (m_WriterBuffers.Count > 0) // 전송할 데이터가 있는가?
                    {
                        FlushForce();
                    }
                    else
                    {
                        Thread.Sleep(10);
                    }
                }
            }
            catch (Exception ex)
            {
                if (IsShowException(ex)) SLog.Exception(TAG, ex);
            }
            finally
            {
                IsRunSender = false;
                Stop();
            }
        }

        private void WaitForDisconnectFlush()
        {
            CanSend = false;
        }
        
        private readonly Queue<SWriter> m_WriterBuffers = new Queue<SWriter>();

        private readonly List<SWriter> m_FlushTemp = new List<SWriter>();
        /// <summary>
        /// Called from the sender thread and from Disconnect. The outer lock serializes flushes,
        /// while the inner lock is held only to move queued writers into m_FlushTemp, so Send is
        /// not blocked during network writes.
        /// </summary>
        private void FlushForce()
        {
            lock (m_FlushTemp)
            {
                lock (m_WriterBuffers)
                {
                    m_FlushTemp.AddRange(m_WriterBuffers);
                    m_WriterBuffers.Clear();
                }

                int i = 0;
                try
                {
                    for (; i < m_FlushTemp.Count; i++)
                    {
                        // After a stop, the remaining writers are released without being written.
                        if (IsRunSender && IsRun)
                        {
                            m_FlushTemp[i].BaseStream.CopyTo(Stream);
                        }
                        m_FlushTemp[i].Release();
                        
                    }
                }
                finally
                {
                    // If a write throws, this releases the writer that failed and every writer
                    // after it.
                    for (; i < m_FlushTemp.Count; i++)
                    {
                        m_FlushTemp[i].Release();
                    }
                }

                m_FlushTemp.Clear();
                Stream.Flush();
            }
        }
        
        
        /// <summary>
        /// Drops the writer when stopped or when sending is disabled. The writer's stream must be a
        /// MemoryStream with an accessible buffer, and its first two bytes are reserved for the
        /// size prefix.
        /// </summary>
        public void Send(SWriter writer)
        {
            if (!IsRun || !CanSend) return;

            var packetSize = (int) writer.BaseStream.Length - PacketSize;

            // 패딩(Padding).
            if (packetSize % 16 != 0)
            {
                // Example: a 21-byte body is padded by 11 to 32 bytes, and the stream length
                // becomes 34.
                packetSize += 16 - packetSize % 16;
                writer.BaseStream.SetLength(packetSize + PacketSize);
            }
            
            // The check comes after padding, so it is the padded size that must fit in two bytes.
            if (packetSize > PacketMaxSize)
            {
                throw new InvalidOperationException($"Packet is large than setup size({packetSize} > {PacketMaxSize:X}). please set PACKET_SIZE_3 or PACKET_SIZE_4");
            }
            
            if (!(writer.BaseStream is MemoryStream ms) || !ms.TryGetBuffer(out var buffer) || buffer.Array == null)
            {
                throw new NotImplementedException(writer.BaseStream.GetType().FullName);
            }
            
            // Rewinding leaves the stream at the prefix, so FlushForce's CopyTo later sends the
            // packet from its first byte.
            writer.Seek(0, SeekOrigin.Begin);
            IList<byte> array = buffer;
            array[0] = (byte)(packetSize & 0xFF);
            array[1] = (byte)((packetSize >> 8) & 0xFF);

            // fast & good cipher
            IndexCipher.Encryption(buffer.Array, buffer.Offset, PacketSize);
            // The prefix always goes through IndexCipher, and only the body's cipher depends on
            // Cipher, mirroring the reader.
            if (Cipher != null)
            {
                // Encryption and enqueueing share one lock because every sending thread uses the
                // same m_EncBuffer.
                lock (m_WriterBuffers)
                {
                    if (m_EncBuffer == null || m_EncBuffer.Length < buffer.Count)
                    {
                        // The buffer is at least ClientSendBuffer; for example, a 3000-byte packet
                        // under the default setting gets 65535 bytes, while larger requests grow
                        // by a factor of 2.0, 1.2 or 1.1 depending on size.
                        m_EncBuffer = new byte[Math.Max(settings.ClientSendBuffer, (int)(buffer.Count * (buffer.Count > 1000000 ? buffer.Count > 100000000 ? 1.1 : 1.2 : 2.0 /* 보수적인 폭증 개수 할당정책사용 */)))];
                    }

                    var size = Cipher.Encrypt(buffer.Array, buffer.Offset + PacketSize, packetSize, ref m_EncBuffer);
                    if (size != packetSize)
                    {
                        SLog.Error(TAG, $"Send:Invalid transfer packet size! {size} != {packetSize}");
                        throw new Exception("Unkown size error");
                    }
                    // The ciphertext is copied back over the body in place, just after the prefix.
                    Buffer.BlockCopy(m_EncBuffer, 0, buffer.Array, buffer.Offset + PacketSize, packetSize);
                    m_WriterBuffers.Enqueue(writer);
                }
            }
            else
            {
                IndexCipher.Encryption(buffer.Array, buffer.Offset + PacketSize, packetSize);
                
                lock (m_WriterBuffers)
                {
                    m_WriterBuffers.Enqueue(writer);    
                }
            }
        }

        /// <summary>
        /// 연결해제 예외사항필터
        /// </summary>
        private bool IsShowException(Exception e)
        {
            // Walks the InnerException chain to the first SocketException. A connection reset
            // stops the connection, and the result is true only while the connection is still
            // running, so errors raised by a close are suppressed.
            Exception ex = e;
            for (; ex != null && !(ex is SocketException); ex = ex.InnerException) { }

            // SocketException, ErrorCode : 10054
            if (ex is SocketException ss && ss.SocketErrorCode == SocketError.ConnectionReset)
            {
                Stop();
            }

            if (IsRun) return true;
            return false;
        }
    }
}
