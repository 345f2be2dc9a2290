/*
 * Serves one client connection on a background thread: it reads frames through Comm, answers ping
 * frames with pong, and turns XML call requests into CallEvent notifications before replying with
 * a success response. The caller builds the service around an already connected socket and calls
 * Start once. Stop ends the service, and any exception does too, including a closed connection or
 * a malformed request. In every case the socket is closed and CloseEvent is raised from the worker
 * thread, so handlers of both events run on that thread.
 */
using System;
using System.Net.Sockets;
using System.Xml;
using System.Text;
using System.Threading;

using Taldaria.Misc;

namespace Taldaria.Device
{
      public class AppService
      {

            //交互socket
            private Socket _sock;

            private EventHandler _closeEvent;

            /// <summary>
            /// Raised once, when the worker loop exits, with null event arguments.
            /// </summary>
            public event EventHandler CloseEvent
            {
                  add
                  {
                        _closeEvent = (EventHandler)EventHandler.Combine(_closeEvent, value);
                  }
                  remove
                  {
                        _closeEvent = (EventHandler)EventHandler.Remove(_closeEvent, value);
                  }
            }

            private EventHandler _callEvent;

            public event EventHandler CallEvent
            {
                  add
                  {
                        _callEvent = (EventHandler)EventHandler.Combine(_callEvent, value);
                  }
                  remove
                  {
                        _callEvent = (EventHandler)EventHandler.Remove(_callEvent, value);
                  }
            }

            //通讯线程
            private Thread _thread;
            private bool _stop;
            /// <summary>
            /// Milliseconds from Environment.TickCount, taken at Start and after each received
            /// frame; the value wraps around after about 24.9 days.
            /// </summary>
            private int _lastacc;

            public AppService(Socket sock)
            {
                  _sock = sock;
                  _stop = false;
            }

            /// <summary>返回最后一次通讯时间</summary>
            public int LastAccess
            {
                  get { return _lastacc; }
            }

            /// <summary>停止事物处理，不要试图重新启动</summary>
            public void Stop()
            {
                  // Closing the socket makes the worker's blocking Receive fail, which is what
                  // throws it out of the loop; setting _stop alone would not wake it. The worker
                  // then closes the socket again and raises CloseEvent.
                  _stop = true;
                  try
                  {
                        _sock.Close();

                  }
                  catch (Exception)
                  {
                  }
            }


            public void Start()
            {
                  _thread = new Thread(new ThreadStart(doWork));
                  _thread.Start();

                  // Set after the thread starts, so LastAccess has a value before the first frame
                  // arrives.
                  _lastacc = Environment.TickCount;
            }

            public String getClientAddr()
            {
                  return _sock.RemoteEndPoint.ToString();
            }

            public void doWork()
            {
                  try
                  {
                        Comm comm = new Comm(_sock);

                        while (!_stop)
                        {
                              Frame frame = comm.readFrame();
                              
                              //计入最后操作时间
                              _lastacc = Environment.TickCount;

                              switch (frame._type)
                              {
                                    case Frame.TYPE_REQ:
                                      
                                          // A request must come as a single frame marked with the
                                          // end flag, so requests split across several frames are
                                          // rejected.
                                          if ((frame._flag & Frame.FLAG_END) != Frame.FLAG_END)
                                                throw new Exp("帧标志错，不是结束标志");
                                          
                                          if (frame._len <= 0)
                                                throw new Exp("帧长度错");

                                          string xml = Encoding.UTF8.GetString(frame._buff);

                                          XmlDocument doc = new XmlDocument();
                                          // With no resolver, the parser cannot fetch external
                                          // DTDs or entities named in the XML.
                                          doc.XmlResolver = null;
                                          doc.LoadXml(xml);

                                          // Selects the root element named tran; if the root has
                                          // another name, tran is null and the next line throws,
                                          // which closes the connection.
                                          XmlElement tran = (XmlElement) doc.SelectSingleNode("tran");
                                          string code = tran.GetAttribute("code");

                                          if (code == "call")
                                          {
                                              //响应来电事件
                                              string phone = tran.GetAttribute("numb");
                                              string name = tran.GetAttribute("name");
                                              string addr = tran.GetAttribute("addr");


                                              CallEventArgs callEventArgs = new CallEventArgs();
                                              callEventArgs.PhoneNum = phone;
                                              callEventArgs.Name = name;
                                              callEventArgs.Address = addr;

                                              
                                              if (_callEvent != null)
                                              {
                                                  // Handlers run synchronously on this thread. The
                                                  // response goes out only after they return, and an
                                                  // exception from a handler ends the connection
                                                  // without a response.
                                                  _callEvent(this,callEventArgs);
                                              }

                                              //回报通讯正确
                                              string msg = "<tran code=\"call\" rc=\"0\" msg=\"ok\"/>";
                                              comm.sendFrame(Frame.TYPE_RSP, Frame.FLAG_END, Encoding.UTF8.GetBytes(msg));
                                          }
                                          else
                                          {
                                                throw new Exp("交易名称错");
                                          }

                                          break;

                                    case Frame.TYPE_PING:
                                          //回应PONG
                                          comm.sendFrame(Frame.TYPE_PONG,Frame.FLAG_END,null);
                                          break;

                                    default:
                                          throw new Exp("未知类型");
                              }
                        }
                  }
                  catch (Exception)
                  {

                  }

                  //关闭socket
                  try
                  {
                        // Runs after a normal stop and after any exception, so the socket is
                        // closed on every exit path. An error from closing a socket that Stop
                        // already closed is swallowed.
                        _sock.Close();
                  }
                  catch (Exception)
                  {
                  }
                  
                  if (_closeEvent != null)
                        _closeEvent(this,null);
            }

      }
      
      interface IPlugging
      {
            void InitPlugging();
      }
}
