/*
 * Delivers keyed server data either as one-shot query replies or as live subscription streams that
 * are caught up from a snapshot. A one-shot request goes over a fresh dealer socket. A
 * subscription opens a per-key subject, subscribes the SUB socket to the key and sends a snapshot
 * request over a shared dealer socket. Updates that arrive while a key is catching up are buffered
 * by seek info. When the snapshot reply arrives it is published first, buffered updates at or
 * after its seek info are replayed, and then the key switches to live delivery. Run must be called
 * to create the subscriber socket and start the poller thread, which runs the socket handlers and
 * every task that touches those sockets.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Client.Common.Utilities;
using Client.Communication.BackUps;
using Client.Communication.Configurations;
using Client.Communication.Interfaces;
using Global = Client.Common.Utilities.Global;
using Microsoft.Win32.SafeHandles;
using NetMQ;
using NetMQ.Sockets;
using NLog;

namespace Client.Communication.EndPoints
{
    /// <summary>
    /// TKey identifies a subscription and doubles as its SUB topic; TSeekInfo orders buffered
    /// updates so they can be compared against a snapshot's position.
    /// </summary>
    public class SubscriberEndPoint<TKey, TRequest, TResponse, TReply, TSeekInfo> : IServerState, ICommunicationEndPoint<TRequest, TResponse>
        where TSeekInfo : IComparable<TSeekInfo>
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientCommLogger");
        /// <summary>
        /// Holds the disposables for each key: its response subject, its catching-up subject and
        /// the subscription that starts catch-up. Unsubscribe disposes the entry for its key.
        /// </summary>
        private readonly ConcurrentDictionary<TKey, CompositeDisposable> _subscriberCleanup = new ConcurrentDictionary<TKey, CompositeDisposable>();
        private readonly string _heartbeatMessage = "HB";
        /// <summary>
        /// Starts as NotConnected. Connect pushes Connected, and the subscription made in the
        /// constructor turns that into a fresh catch-up for every key.
        /// </summary>
        private readonly BehaviorSubject<EndPointState> _connectionState = new BehaviorSubject<EndPointState>(EndPointState.NotConnected);

        /// <summary>
        /// Created in Connect and given both sockets, the poller, both configurations and the state
        /// subject.
        /// </summary>
        private StreamableEndPointBackUpManager<TKey, TRequest, TResponse, TReply, TSeekInfo> _backUpManager;
        private Task _subscribeWorker;
        private readonly Subject<TRequest> _requests;
        /// <summary>
        /// A key's presence here means it is subscribed. Updates and snapshot replies for absent
        /// keys are dropped.
        /// </summary>
        private readonly ConcurrentDictionary<TKey, Subject<TResponse>> _responsesStreams;
        /// <summary>
        /// A per-key gate that starts open. The snapshot handler closes it while it replays
        /// buffered data, so OnDataReceived for that key waits at WaitOne.
        /// </summary>
        private readonly ConcurrentDictionary<TKey, ManualResetEvent> _blockUpdates;
        /// <summary>
        /// A plain Dictionary, so every access goes through lock(_catchupStreams). Each key maps
        /// seek info to a list, which keeps several updates that share one seek value.
        /// </summary>
        private readonly Dictionary<TKey, SortedDictionary<TSeekInfo, List<TResponse>>> _catchupStreams;
        private readonly ConcurrentDictionary<TKey, Task> _catchupWorkers;
        /// <summary>
        /// True means updates for the key are buffered and a snapshot is being requested; false
        /// means updates are published directly.
        /// </summary>
        private readonly ConcurrentDictionary<TKey, BehaviorSubject<bool>> _isRequestCatchingUp;
        private int _reConnectCounter = 0;

        private readonly Func<TRequest, TKey> _requestsKeySelector;
        private readonly Func<TRequest, int> _requestsTypeSelector;
        private readonly Func<TReply, TKey> _replyKeySelector;
        private readonly Func<TReply, TSeekInfo> _replySeekInfoSelector;
        private readonly Func<TReply, TResponse> _replyResponseSelector;

        private readonly StreamableQueryEndPointConfiguration<TKey, TRequest, TResponse, TReply, TSeekInfo> _endPointConfiguration;
        /// <summary>
        /// Copies only the addresses, precedence, heartbeat interval and watermark of the
        /// configuration passed in; the selectors and the protocol channel are not copied.
        /// </summary>
        private readonly StreamableQueryEndPointConfiguration<TKey, TRequest, TResponse, TReply, TSeekInfo> _defaultEndPointConfiguration;
        private readonly IProtocolChannel _protocolChannel;

        public IObservable<EndPointState> ConnectionState => _connectionState;

        public EndPointState State => _connectionState.Value;
        private readonly CompositeDisposable _cleanup;
        private readonly CancellationTokenSource _cancellationSource;
        /// <summary>
        /// A NetMQPoller is also a TaskScheduler. Tasks started on _cacheUpdatePoller therefore run
        /// on the thread created by Run, the same thread that reads the sockets.
        /// </summary>
        private readonly NetMQPoller _heartbeatPoller;
        private readonly NetMQPoller _cacheUpdatePoller;
        private NetMQ.Sockets.SubscriberSocket _cacheUpdateSocket;
        private int _connectionCount;
        /// <summary>
        /// Shared by every subscription for its snapshot requests; replies are handled by
        /// SnapshotDealerSocket_ReceiveReady once the poller is running.
        /// </summary>
        private readonly NetMQ.Sockets.DealerSocket _snapshotDealerSocket;

        /// <summary>
        /// A null configuration throws ArgumentNullException. The dealer connects here, but its
        /// replies are not read until Run starts the poller.
        /// </summary>
        public SubscriberEndPoint(StreamableQueryEndPointConfiguration<TKey, TRequest, TResponse, TReply, TSeekInfo> configuration)
        {
            _logger.Info("{Class} : {Method}, Subscriber Endpoint.", nameof(SubscriberEndPoint<TKey, TRequest, TResponse, TReply, TSeekInfo>), nameof(SubscriberEndPoint<TKey, TRequest, TResponse, TReply, TSeekInfo>));

            _endPointConfiguration = configuration ?? throw new ArgumentNullException(nameof(configuration));

            try
            {
                _heartbeatPoller = new NetMQPoller();
                _cacheUpdatePoller = new NetMQPoller();

                _snapshotDealerSocket = new DealerSocket(default);
                _cacheUpdatePoller.Add(_snapshotDealerSocket);
                // A random GUID identity lets the server route replies back to this particular
                // dealer.
                _snapshotDealerSocket.Options.Identity = Encoding.ASCII.GetBytes(Guid.NewGuid().ToString());
                _snapshotDealerSocket.Options.HeartbeatInterval = _endPointConfiguration.HeartbeatInterval;
                // The timeout is three heartbeat intervals; for example, a 5 s interval gives a 15
                // s timeout.
                _snapshotDealerSocket.Options.HeartbeatTimeout = TimeSpan.FromMilliseconds(_endPointConfiguration.HeartbeatInterval.TotalMilliseconds * 3);
                _snapshotDealerSocket.Options.TcpKeepalive = true;
                _snapshotDealerSocket.ReceiveReady += SnapshotDealerSocket_ReceiveReady;
                _snapshotDealerSocket.Connect(_endPointConfiguration.QueryEndPoint);

                _defaultEndPointConfiguration = new StreamableQueryEndPointConfiguration<TKey, TRequest, TResponse, TReply, TSeekInfo>()
                {
                    QueryEndPoint = configuration.QueryEndPoint,
                    StreamEndpoint = configuration.StreamEndpoint,
                    precedence = configuration.precedence,
                    HeartbeatInterval = configuration.HeartbeatInterval,
                    ZmqHighWatermark = configuration.ZmqHighWatermark,
                };

                _requestsKeySelector = _endPointConfiguration.RequestsKeySelector;
                _requestsTypeSelector = _endPointConfiguration.RequestsTypeSelector;
                _replyKeySelector = _endPointConfiguration.ReplyKeySelector;
                _replySeekInfoSelector = _endPointConfiguration.ReplySeekInfoSelector;
                _replyResponseSelector = _endPointConfiguration.ReplyResponseSelector;
                _protocolChannel = _endPointConfiguration.ProtocolChannel;
                _requests = new Subject<TRequest>();
                _responsesStreams = new ConcurrentDictionary<TKey, Subject<TResponse>>();
                _blockUpdates = new ConcurrentDictionary<TKey, ManualResetEvent>();
                _catchupStreams = new Dictionary<TKey, SortedDictionary<TSeekInfo, List<TResponse>>>();
                _isRequestCatchingUp = new ConcurrentDictionary<TKey, BehaviorSubject<bool>>();

                _cleanup = new CompositeDisposable();
                _subscriberCleanup = new ConcurrentDictionary<TKey, CompositeDisposable>();
                _cancellationSource = new CancellationTokenSource();
                _catchupWorkers = new ConcurrentDictionary<TKey, Task>();


                // Only Connected and Disconnected act, so the throwing arm of the switch is not
                // reached. Connected pushes true to every key. Because of DistinctUntilChanged, a
                // key that was live (false) starts a new snapshot catch-up, while a key already at
                // true is left alone. Disconnected pushes false.
                _connectionState
                  .Subscribe(state =>
                  {
                      if (state is EndPointState.Connected or EndPointState.Disconnected)
                      {
                          bool replay = state switch
                          {
                              EndPointState.Connected => true,
                              EndPointState.Disconnected => false,
                              _ => throw new ArgumentOutOfRangeException(nameof(state), state, null)
                          };

                          foreach (var isCatchingUp in _isRequestCatchingUp)
                          {
                              isCatchingUp.Value.OnNext(replay);
                          }
                      }
                  }).Cleanup(_cleanup);
            }
            catch (ArgumentNullException e)
            {
                _logger.Error(e, e.Message);
                throw;
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Starts a background thread named "Subs_" plus the endpoint name. The thread connects,
        /// then blocks in the poller's Run until Dispose stops it, and then disposes the SUB
        /// socket.
        /// </summary>
        public void Run()
        {
            var _ = new Thread(() =>
            {
                Connect();

                _cacheUpdatePoller.Run();

                _cacheUpdateSocket?.Dispose();
            });

            _.IsBackground = true;
            _.Name = "Subs_" + _endPointConfiguration.Name;
            _.Start();
        }

        /// <summary>
        /// Runs on the poller thread before the poller starts, so adding sockets and handlers here
        /// needs no synchronization. Any exception is only logged, and the state then stays where
        /// it was.
        /// </summary>
        private void Connect()
        {
            try
            {
                _cacheUpdateSocket = new SubscriberSocket(default);
                _cacheUpdateSocket.Options.ReceiveHighWatermark = _endPointConfiguration.ZmqHighWatermark;
                _cacheUpdateSocket.Options.SendHighWatermark = _endPointConfiguration.ZmqHighWatermark;
                _cacheUpdateSocket.Options.HeartbeatInterval = _endPointConfiguration.HeartbeatInterval;
                _cacheUpdateSocket.Options.HeartbeatTimeout = TimeSpan.FromMilliseconds(_endPointConfiguration.HeartbeatInterval.TotalMilliseconds * 3);
                _cacheUpdateSocket.Options.TcpKeepalive = true;
                _backUpManager = new StreamableEndPointBackUpManager<TKey, TRequest, TResponse, TReply, TSeekInfo>(_cacheUpdateSocket, _snapshotDealerSocket, _cacheUpdatePoller, _endPointConfiguration, _defaultEndPointConfiguration, _connectionState);
                _backUpManager.Start();
                _cacheUpdateSocket.Connect(_endPointConfiguration.StreamEndpoint);
                // Subscribing to the heartbeat topic lets the socket receive heartbeats even when
                // no key is subscribed.
                _cacheUpdateSocket.Subscribe(_heartbeatMessage);

                _cacheUpdateSocket.ReceiveReady += OnSubscriberMessage;
                _cacheUpdatePoller.Add(_cacheUpdateSocket);
                // Publishing Connected starts catch-up for keys that were subscribed before Run,
                // because their workers are waiting in WaitUntilConnected.
                _connectionState.OnNext(EndPointState.Connected);
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        /// <summary>
        /// A key that is already subscribed is only logged, and Send then returns the existing
        /// subject, so all callers for one key share a single stream. Exceptions are logged and not
        /// rethrown.
        /// </summary>
        private void Subscribe(TRequest request)
        {
            try
            {
                var key = _requestsKeySelector(request);

                _logger.Info("{Class} : {Method}, [{Name}] Subscribing for the key: {key}.", nameof(SubscriberEndPoint<TKey, TRequest, TResponse, TReply, TSeekInfo>), nameof(Subscribe), _endPointConfiguration.Name, key);

                if (_responsesStreams.ContainsKey(key))
                {
                    _logger.Info("{Class} : {Method},  [{Name}] {key} Response streams already contain the Key.", nameof(SubscriberEndPoint<TKey, TRequest, TResponse, TReply, TSeekInfo>), nameof(Subscribe), _endPointConfiguration.Name, key);
                }
                else
                {
                    var subscriptions = new CompositeDisposable();
                    var responseStreams = new Subject<TResponse>();
                    responseStreams.Cleanup(subscriptions);

                    _responsesStreams.TryAdd(key, responseStreams);
                    // The gate starts signalled, so updates flow until a snapshot reply closes it.
                    _blockUpdates.TryAdd(key, new ManualResetEvent(true));

                    if (!_subscriberCleanup.TryAdd(key, subscriptions))
                    {
                        throw new InvalidOperationException("Unable to set up");
                    }

                    var isRequestCatchingUpSubject = new BehaviorSubject<bool>(true);
                    isRequestCatchingUpSubject.Cleanup(subscriptions);
                    _isRequestCatchingUp.TryAdd(key, isRequestCatchingUpSubject);

                    // The BehaviorSubject replays its initial true as soon as it is subscribed, so
                    // catch-up starts immediately. Later catch-ups start only after the value has
                    // gone to false and back to true.
                    isRequestCatchingUpSubject.DistinctUntilChanged().Where(state => state).Subscribe(isCatchingUp =>
                    {
                        // Task.Run is called before TryAdd, so the worker runs even if TryAdd
                        // fails because the key already has a tracked worker.
                        _catchupWorkers.TryAdd(key, Task.Run(() =>
                        {
                            try
                            {
                                // The worker only waits for the connection and then queues the
                                // real work onto the poller, so it finishes quickly and removes
                                // itself in finally.
                                WaitUntilConnected();
                                WaitUntilCaughtUp(request);
                            }
                            finally
                            {
                                _catchupWorkers.TryRemove(key, out _);
                            }
                        }, _cancellationSource.Token));
                    }).Cleanup(subscriptions);

                    _requests.OnNext(request);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }


        /// <summary>
        /// Drains every queued reply. Frame 0 is the empty delimiter and frame 1 is the payload. A
        /// null reply or null key, or a key that is no longer subscribed, returns early, and any
        /// remaining replies stay queued for the next ReceiveReady.
        /// </summary>
        private void SnapshotDealerSocket_ReceiveReady(object sender, NetMQSocketEventArgs e)
        {
            NetMQMessage message = default;
            while (e.Socket.TryReceiveMultipartMessage(ref message)) // receives empty frame, data from server. 
            {
                var snapshot = _protocolChannel.Deserialize<TReply>(message[1].Buffer);

                var queryKey = snapshot == null ? default : _endPointConfiguration.ReplyKeySelector(snapshot);
                if (snapshot == null || queryKey == null)
                {
                    _logger.Warn("{Class} : {Method}, {Name} Null Data Recieved.", nameof(SubscriberEndPoint<TKey, TRequest, TResponse, TReply, TSeekInfo>), nameof(SnapshotDealerSocket_ReceiveReady), _endPointConfiguration.Name);
                    return;
                }

                var query = snapshot == null ? default : _replySeekInfoSelector(snapshot);
                if (!_responsesStreams.ContainsKey(queryKey))
                {
                    return;
                }

                {
                    // The snapshot itself is published before any buffered update, so subscribers
                    // see the base state first.
                    var response = _replyResponseSelector(snapshot);
                    NotifyData(queryKey, response);

                    _logger.Info("{Class} : {Method}, {Name} {key} catchup.", nameof(SubscriberEndPoint<TKey, TRequest, TResponse, TReply, TSeekInfo>), nameof(SnapshotDealerSocket_ReceiveReady), _endPointConfiguration.Name, queryKey);

                    if (_blockUpdates.TryGetValue(queryKey, out var mre))
                    {
                        try
                        {
                            // While the gate is closed, OnDataReceived calls for this key block,
                            // so nothing is buffered or published between the replay and the
                            // switch to live.
                            mre.Reset();

                            lock (_catchupStreams)
                            {
                                if (_catchupStreams.ContainsKey(queryKey))
                                {
                                    foreach (var progress in _catchupStreams[queryKey])
                                    {
                                        // For example, with a snapshot at seek 100 and buffered
                                        // seeks 98, 100 and 101, the entry at 98 is skipped as
                                        // old, and 100 then 101 are replayed in ascending order
                                        // through the SortedDictionary.
                                        if (progress.Key.CompareTo(query) >= 0)
                                        {
                                            foreach (var data in progress.Value)
                                            {
                                                NotifyData(queryKey, data);
                                            }
                                        }
                                        else
                                        {
                                            Console.WriteLine("Old Data");
                                        }
                                    }

                                    // The buffer is emptied but the key's entry is kept, so a
                                    // later catch-up reuses it.
                                    _catchupStreams[queryKey].Clear();
                                }
                            }

                            // Setting false marks the key live, and OnDataReceived then publishes
                            // directly instead of buffering.
                            _isRequestCatchingUp[queryKey].OnNext(false);
                        }
                        finally
                        {
                            mre.Set();
                        }
                    }

                    _logger.Info("{Class} : {Method}, {Name} {key} catchup complete.", nameof(SubscriberEndPoint<TKey, TRequest, TResponse, TReply, TSeekInfo>), nameof(SnapshotDealerSocket_ReceiveReady), _endPointConfiguration.Name, queryKey);
                }
            }
        }


        /// <summary>
        /// Does not block. It queues a task on the poller, which subscribes the SUB socket to the
        /// key before sending the snapshot request, so updates published after the request land in
        /// the buffer.
        /// </summary>
        private void WaitUntilCaughtUp(TRequest request)
        {
            try
            {
                new Task(() =>
                {
                    var queryKey = _requestsKeySelector(request);
                    if (queryKey is string keyString)
                    {
                        // SUB filtering matches by prefix. For the endpoint with this name a
                        // trailing '|' is appended, and Unsubscribe appends the same suffix so the
                        // two filters match.
                        if (_endPointConfiguration.Name.Equals("VolGreekEndPointMsgPack") && !keyString.EndsWith('|'))
                        {
                            keyString += '|';
                        }
                        _cacheUpdateSocket.Subscribe(keyString);
                    }
                    else
                    {
                        // A key that is not a string is subscribed by its serialized bytes.
                        _cacheUpdateSocket.Subscribe(_protocolChannel.Serialize(queryKey));
                    }

                    var requestMessage = _protocolChannel.Serialize(request);

                    _logger.Info("WaitUntilCaughtUp: Sending request for {key}", queryKey);

                    // Sends the empty delimiter frame and then the request, the same layout the
                    // reply handler reads as message[1].
                    _snapshotDealerSocket.SendMoreFrameEmpty().SendFrame(requestMessage);

                    _logger.Info("WaitUntilCaughtUp: Request sent for {key}", queryKey);
                }).Start(_cacheUpdatePoller);
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }

        /// <summary>
        /// Polls every 100 ms. On cancellation it returns without a connection, and the caller
        /// still goes on to WaitUntilCaughtUp.
        /// </summary>
        private void WaitUntilConnected()
        {
            while (State != EndPointState.Connected)
            {
                if (_cancellationSource.IsCancellationRequested) return;

                Thread.Sleep(100);
            }
        }


        /// <summary>
        /// Frame 0 is the topic and frame 1 is the payload. Heartbeats are skipped. The topic is
        /// converted to TKey with the invariant culture, so for an int key the topic "42" becomes
        /// 42. A topic that cannot be converted throws; the exception is logged, and the rest of
        /// the batch waits for the next ReceiveReady.
        /// </summary>
        private void OnSubscriberMessage(object sender, NetMQSocketEventArgs e)
        {
            try
            {
                NetMQMessage message = default;

                while (e.Socket.TryReceiveMultipartMessage(ref message))
                {
                    if (_cancellationSource.IsCancellationRequested) return;

                    var broadcastType = message[0].ConvertToString();
                    if (broadcastType == _heartbeatMessage)
                    {
                        continue;
                    }

                    var queryKey = (TKey)Convert.ChangeType(message[0].ConvertToString(), typeof(TKey), CultureInfo.InvariantCulture);
                    if (_responsesStreams.ContainsKey(queryKey))
                    {
                        var response = _protocolChannel.Deserialize<TReply>(message[1].Buffer);
                        if (response != null)
                        {
                            var seqId = _replySeekInfoSelector.Invoke(response);
                            var result = _replyResponseSelector.Invoke(response);
                            OnDataReceived(queryKey, result, seqId);
                        }
                        else
                        {
                            // A payload that deserializes to null is still forwarded, as a default
                            // response with default seek info.
                            OnDataReceived(queryKey, default, default);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }


        /// <summary>
        /// Waits on the key's gate first, so a snapshot replay in progress completes before this
        /// update is handled. While the key is catching up, the update is buffered under its seek
        /// info; for example, two updates at seek 7 share one list in arrival order. Otherwise it
        /// is published. A key without a gate, which means it was unsubscribed, is ignored.
        /// </summary>
        private void OnDataReceived(TKey queryKey, TResponse queryData, TSeekInfo seekInfo)
        {
            try
            {
                ManualResetEvent mre;
                if (!_blockUpdates.TryGetValue(queryKey, out mre)) return;

                mre.WaitOne();

                if (_isRequestCatchingUp.ContainsKey(queryKey) && _isRequestCatchingUp[queryKey].Value)
                {
                    lock (_catchupStreams)
                    {
                        if (!_catchupStreams.ContainsKey(queryKey))
                        {
                            _catchupStreams.Add(queryKey, new SortedDictionary<TSeekInfo, List<TResponse>>());
                        }

                        if (!_catchupStreams[queryKey].ContainsKey(seekInfo))
                        {
                            _catchupStreams[queryKey].Add(seekInfo, new List<TResponse>());
                        }

                        _catchupStreams[queryKey][seekInfo].Add(queryData);
                    }
                }
                else
                {
                    NotifyData(queryKey, queryData);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
        }


        /// <summary>
        /// Runs on the thread pool with its own dealer socket, which the using statement disposes,
        /// so the poller-owned sockets are untouched. It waits up to QueyTimeout for the reply. A
        /// timeout or a null reply yields default, and the observable emits that single value and
        /// completes.
        /// </summary>
        private IObservable<TResponse> GetData(TRequest request)
        {
            return Task.Run(() =>
            {
                using var socket = new DealerSocket(default);
                socket.Options.Identity = Encoding.ASCII.GetBytes(Guid.NewGuid().ToString());
                socket.Options.HeartbeatInterval = _endPointConfiguration.HeartbeatInterval;
                socket.Options.HeartbeatTimeout = TimeSpan.FromMilliseconds(_endPointConfiguration.HeartbeatInterval.TotalMilliseconds * 3);
                socket.Connect(_endPointConfiguration.QueryEndPoint);

                var requestMessage = _protocolChannel.Serialize(request);

                socket.SendMoreFrameEmpty().SendFrame(requestMessage);

                var messages = new List<byte[]>();
                if (socket.TryReceiveMultipartBytes(_endPointConfiguration.QueyTimeout, ref messages, 2)) // Receives empty frame and data from server
                {
                    var response = _protocolChannel.Deserialize<TReply>(messages[1]);
                    if (response != null)
                    {
                        return _replyResponseSelector.Invoke(response);
                    }
                }

                return default;
            }).ToObservable();
        }


        /// <summary>
        /// Skips keys that have no subject and subjects that are already disposed, so late updates
        /// after Unsubscribe are dropped.
        /// </summary>
        private void NotifyData(TKey queryKey, TResponse queryData)
        {
            if (_responsesStreams.TryGetValue(queryKey, out var subject) && !subject.IsDisposed)
            {
                subject.OnNext(queryData);
            }
        }

        /// <summary>
        /// Dispatches on the request-type selector. Types 1, 3 and 6 are one-shot queries, type 2
        /// subscribes and returns the key's shared subject, and type 4 unsubscribes.
        /// </summary>
        public IObservable<TResponse> Send(TRequest request)
        {
            var queryType = _requestsTypeSelector(request);
            switch (queryType)
            {
                case 1:
                case 3:
                case 6:
                    return GetData(request);
                case 2:
                    {
                        Subscribe(request);
                        if (_responsesStreams.TryGetValue(_requestsKeySelector(request), out var subject))
                        {
                            return subject;
                        }
                        else
                        {
                            // Reached when Subscribe failed and logged an exception without
                            // registering the key.
                            return Observable.Empty<TResponse>();
                        }
                    }
                case 4:
                    {
                        Unsubscribe(request);
                        break;
                    }
                default:
                    break;
            }

            // Type 4 and unknown types return null, and the object overload below then also
            // returns null.
            return null;
        }

        /// <summary>
        /// A request of the wrong type throws InvalidCastException. The responses are boxed to
        /// object.
        /// </summary>
        public IObservable<object> Send(object request)
        {
            return Send((TRequest)request)?.Select(x => (object)x);
        }

        /// <summary>
        /// Removes the stream first, so the handlers start ignoring the key. Under the lock it then
        /// drops the buffer and sets the gate, which releases any OnDataReceived call waiting on
        /// it. A later Subscribe for the same key creates a fresh subject.
        /// </summary>
        private void Unsubscribe(TRequest request)
        {
            var reqKey = _requestsKeySelector(request);

            _logger.Info("{Class} : {Method}, {Name} {reqKey} unsubscribing.", nameof(SubscriberEndPoint<TKey, TRequest, TResponse, TReply, TSeekInfo>), nameof(Unsubscribe), _endPointConfiguration.Name, reqKey);
            if (!_responsesStreams.ContainsKey(reqKey))
            {
                _logger.Info("{Class} : {Method},  {Name} {reqKey} unable to find response stream.", nameof(SubscriberEndPoint<TKey, TRequest, TResponse, TReply, TSeekInfo>), nameof(Unsubscribe), _endPointConfiguration.Name, reqKey);
                return;
            }

            _responsesStreams.TryRemove(reqKey, out var subject);
            lock (_catchupStreams)
            {
                _catchupStreams.Remove(reqKey);
                if (_blockUpdates.TryGetValue(reqKey, out var mre))
                {
                    mre.Set();
                }
            }

            _catchupWorkers.TryRemove(reqKey, out _);

            // Runs on the poller because the SUB socket may only be used from that thread.
            new Task(() =>
            {
                if (reqKey is string keyString)
                {
                    if (_endPointConfiguration.Name.Equals("VolGreekEndPointMsgPack") && !keyString.EndsWith('|'))
                    {
                        keyString += '|';
                    }
                    _cacheUpdateSocket.Unsubscribe(keyString);
                }
                else
                {
                    _cacheUpdateSocket.Unsubscribe(_protocolChannel.Serialize(reqKey));
                }
            }).Start(_cacheUpdatePoller);


            _blockUpdates.TryRemove(reqKey, out var mre1);
            // Pushes false before the subject is disposed, so no further catch-up is triggered for
            // this key.
            if (_isRequestCatchingUp.TryRemove(reqKey, out var subject1))
            {
                subject1.OnNext(false);
            }

            if (_subscriberCleanup.TryGetValue(reqKey, out var cleanup))
            {
                // Disposing the key's CompositeDisposable releases its response subject, its
                // catching-up subject and its catch-up subscription together.
                cleanup.Dispose();
            }

            _subscriberCleanup.TryRemove(reqKey, out _);

            _logger.Info("{Class} : {Method},  {Name} {reqKey} unsubscribed.", nameof(SubscriberEndPoint<TKey, TRequest, TResponse, TReply, TSeekInfo>), nameof(Unsubscribe), _endPointConfiguration.Name, reqKey);
        }

        /// <summary>
        /// Cancellation comes first, so message loops and WaitUntilConnected exit early. Stopping
        /// the poller ends the thread started by Run, and the sockets are disposed before the
        /// method waits on any remaining catch-up workers.
        /// </summary>
        public void Dispose()
        {
            _cancellationSource.Cancel();
            _cleanup.Dispose();
            _backUpManager.Dispose();
            _connectionState.OnCompleted();
            _connectionState.Dispose();

            _cacheUpdatePoller.Stop();
            if (_heartbeatPoller.IsRunning)
            {
                _heartbeatPoller.Stop();
            }
            _cacheUpdatePoller.Dispose();
            _heartbeatPoller.Dispose();
            _cacheUpdateSocket.Dispose();
            _snapshotDealerSocket.Dispose();
            Task.WaitAll(new List<Task>(_catchupWorkers.Values) { _subscribeWorker }.Where(task => task != null).ToArray());
        }
    }
}
