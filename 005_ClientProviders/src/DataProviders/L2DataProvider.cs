/*
 * Merges several upstream change streams, chosen per request by its RequestType, into one keyed
 * cache of L2Data per request set, and shares that cache among callers by reference count. GetData
 * builds a key from the requests and returns the existing cache for a known key. For a new key it
 * subscribes each upstream source, applies the changes to a private ChangeAwareCache on one
 * event-loop thread and publishes the captured changes through a subject. UnSubscribe must be
 * called with the same request set; it releases the upstream subscriptions, the cache and the
 * key's disposables only when the last holder leaves. Initialize folds three providers' connection
 * states into the one state this provider exposes.
 */
using Client.Communication;
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.MktLibBO;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Interfaces;
using Client.Providers.Utilities;
using DynamicData;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.PlatformServices;
using Client.LibBO.Transactional;

namespace Client.Providers.DataProviders
{
	public class L2DataProvider : IStreamableDataProvider<IEnumerable<SymbolData>>
	{
		/// <summary>
		/// Single thread shared by every key's upstream callbacks, so the updates to each
		/// ChangeAwareCache and its CaptureChanges never run at the same time.
		/// </summary>
		private readonly EventLoopScheduler scheduler = new EventLoopScheduler();
		private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");
		/// <summary>
		/// Live caches by request-set key; this dictionary is also the lock object guarding all
		/// three dictionaries.
		/// </summary>
		private Dictionary<string, IObservableCache<L2Data, string>> query = new Dictionary<string, IObservableCache<L2Data, string>>();
		/// <summary>
		/// Per key, holds the upstream subscriptions and the subject feeding the cache, so one
		/// Dispose releases them together.
		/// </summary>
		private Dictionary<string, CompositeDisposable> queryDisposable = new Dictionary<string, CompositeDisposable>();
		/// <summary>
		/// Number of outstanding GetData calls per key; after teardown the entry stays at zero
		/// rather than being removed.
		/// </summary>
		private Dictionary<string, int> subscriberCounter = new Dictionary<string, int>();
		/// <summary>
		/// Starts Idle and keeps that value until Initialize succeeds and wires the combined
		/// provider state into it; BehaviorSubject replays the latest state to each new subscriber.
		/// </summary>
		private readonly BehaviorSubject<EndPointState> connectionState = new BehaviorSubject<EndPointState>(EndPointState.Idle);
		public IObservable<EndPointState> ConnectionState => connectionState;

		public string ProviderID => "L2DataProvider";

		/// <summary>
		/// Keys "A" and "B" with an ODR account "X" give "A_B_X", and without an account they give
		/// "A_B". UnSubscribe must rebuild the same key, so the order of the requests matters.
		/// </summary>
		private string GenerateKey(IEnumerable<SymbolData> symbolDatas)
		{
			var account = symbolDatas?.Where(x => x.RequestType == "ODR")?.FirstOrDefault()?.Account;
			if (string.IsNullOrEmpty(account)) return string.Join("_", symbolDatas.Select(x => x.QueryKey));
			return string.Join("_", symbolDatas.Select(x => x.QueryKey)) + "_" + account;
		}
		public object GetData(IEnumerable<SymbolData> requestInfo)
		{
			var queryKey = GenerateKey(requestInfo);
			_logger.Info("{Class} : {Method}, Generate key : {key}.", "L2DataProvider", "GetData", queryKey);
			// An empty key, for example from an empty request list, yields a fresh empty cache
			// that is neither counted nor stored, so there is nothing to unsubscribe.
			if (string.IsNullOrEmpty(queryKey))
			{
				return System.Reactive.Linq.Observable.Empty<L2Data>().ToObservableChangeSet(x => x.MapKey).AsObservableCache();
			}

			// Created before the lock and simply dropped when the key already has a cache.
			var L2State = new ChangeAwareCache<L2Data, string>();
			var postChanges = new Subject<bool>();
			IObservableCache<L2Data, string> observable;
			CompositeDisposable disposables;
			lock (query)
			{
				// count is the value before this call (zero for a new key), and that is what the
				// debug line below logs.
				subscriberCounter.TryGetValue(queryKey, out var count);
				_logger.Debug("{Class} : {Method}, Subscribing data for {key}.", "L2DataProvider", "GetData", queryKey);
				subscriberCounter.AddOrUpdate(queryKey, count + 1);
				_logger.Info("{Class} : {Method}, Subscribed data for {key}.", "L2DataProvider", "GetData", queryKey);
				_logger.Debug("{Class} : {Method}, Subscription count of {key} is {count}.", "L2DataProvider", "GetData", queryKey, count);
				// A repeat key returns the shared cache without new upstream subscriptions; the
				// counter has already been raised so that UnSubscribe can balance it.
				if (query.ContainsKey(queryKey))
				{
					_logger.Info("{Class} : {Method}, Data is already Subscribed for {key}.", "L2DataProvider", "GetData", queryKey);
					return query[queryKey];
				}
				if (!queryDisposable.ContainsKey(queryKey))
				{
					queryDisposable.Add(queryKey, new CompositeDisposable());
				}
				disposables = queryDisposable[queryKey];
				// Each true pushed into postChanges takes the changes gathered in L2State since
				// the last capture and feeds them to the exposed cache.
				observable = postChanges.Where(x => x)
					.Select(x => L2State.CaptureChanges())
					.AsObservableCache();
				_logger.Debug("{Class} : {Method}, Adding {key} data in Cache.", "L2DataProvider", "GetData", queryKey);
				// The cache is registered before the upstream subscriptions below exist, and those
				// are made outside the lock, so a concurrent caller with the same key can receive
				// it before any data has flowed.
				query.Add(queryKey, observable);
				_logger.Info("{Class} : {Method}, Added {key} data in Cache.", "L2DataProvider", "GetData", queryKey);
			}
			// Each request type selects its upstream source; unknown types, and LL2 without a
			// TopicQuery, add nothing.
			foreach (SymbolData request in requestInfo)
			{
				if (request.RequestType == "MKR")
				{
					// One MarketMakerQuoteData can expand to several L2Data rows via ToL2Data, and
					// each row is added, updated or removed by its MapKey.
					Helper.GetMktMakerQuoteDataFromProvider<IObservableCache<MarketMakerQuoteData, string>>(request)
						.Connect()
						.DisposeMany()
						.ObserveOn(scheduler)
						.Subscribe(latest =>
						{
							foreach (Change<MarketMakerQuoteData, string> change in latest)
							{						
								IEnumerable<L2Data> services = change.Current?.ToL2Data();
								switch (change.Reason)
								{
									case ChangeReason.Add:
									case ChangeReason.Update:
										{
											foreach (L2Data service in services)
											{
												L2State.AddOrUpdate(service, service.MapKey);
											}
											break;
										}
									case ChangeReason.Remove:
										{
											foreach (L2Data service in services)
											{
												L2State.Remove(service.MapKey);
											}
											break;
										}
									// Refresh and Moved leave L2State untouched, as in the other
									// branches.
									case ChangeReason.Refresh:
										break;
									case ChangeReason.Moved:
										break;
								}
							}
							// Posting once after the whole batch is applied sends one change set
							// per upstream batch. After UnSubscribe disposes the key's composite,
							// the subject throws ObjectDisposedException to a callback still
							// running; the exception is logged and dropped.
							try
							{
								postChanges.OnNext(true);
							}
							catch (ObjectDisposedException)
							{
								_logger.Warn("{Class} : {Method}, stream was disposed.", "L2DataProvider", "GetData");
							}
						}).DisposeWith(disposables);
					continue;
				}
				if (request.RequestType == "MBP")
				{
					// This source, like the order book and LL2 sources, already delivers L2Data,
					// so each change maps one to one onto L2State by MapKey.
					Helper.GetMktBBO10QuoteDataFromProvider<IObservableCache<L2Data, string>>(request)
						.Connect()
						.DisposeMany()
						.ObserveOn(scheduler)
						.Subscribe(latest =>
						{
							foreach (Change<L2Data, string> change in latest)
							{
								switch (change.Reason)
								{
									case ChangeReason.Add:
									case ChangeReason.Update:
										{
											L2State.AddOrUpdate(change.Current,change.Current.MapKey);
											break;
										}
									case ChangeReason.Remove:
										{
											L2State.Remove(change.Current.MapKey);
											break;
										}
									case ChangeReason.Refresh:
										break;
									case ChangeReason.Moved:
										break;
								}
							}
							try
							{
								postChanges.OnNext(true);
							}
							catch (ObjectDisposedException)
							{
								_logger.Warn("Stream was disposed.");
							}
						}).DisposeWith(disposables);
					continue;
				}
				if (request.RequestType == "MBO")
				{
					Helper.GetOrderBookDataFromProvider<IObservableCache<L2Data, string>>(request)
						.Connect()
						.DisposeMany()
						.ObserveOn(scheduler)
						.Subscribe(latest =>
						{
							foreach (Change<L2Data, string> change in latest)
							{
								switch (change.Reason)
								{
									case ChangeReason.Add:
									case ChangeReason.Update:
										{
											L2State.AddOrUpdate(change.Current, change.Current.MapKey);
											break;
										}
									case ChangeReason.Remove:
										{
											L2State.Remove(change.Current.MapKey);
											break;
										}
									case ChangeReason.Refresh:
										break;
									case ChangeReason.Moved:
										break;
								}
							}
							try
							{
								postChanges.OnNext(true);
							}
							catch (ObjectDisposedException)
							{
								_logger.Warn("stream was disposed.");
							}
						}).DisposeWith(disposables);
					continue;
				}
				if (request.RequestType == "ODR")
				{
					// WhereReasonsAre passes only Add, Update and Remove, so the Refresh and Moved
					// cases below are never reached from this stream.
					Helper.GetOpenOrdeDataFromProvider<IObservableCache<Order, string>>(request)
						.Connect()
						.DisposeMany()
						.WhereReasonsAre(ChangeReason.Add,ChangeReason.Update, ChangeReason.Remove)
						.ObserveOn(scheduler)
						.Subscribe(latest =>
						{
							foreach (Change<Order, string> change in latest)
							{
								var order = change.Current;
								var openOrder = order?.ToL2Data();
								// Orders for other symbols are skipped, as are orders for another
								// account when the request names one; the continue statements in
								// the switch also move on to the next change.
								if (openOrder.OrderData.Symbol != request.Symbol) continue;
								if (!string.IsNullOrEmpty(request.Account) && openOrder.OrderData.Account != request.Account) continue;
								switch (change.Reason)
								{
									case ChangeReason.Refresh:
										continue;
									case ChangeReason.Moved:
										continue;
									case ChangeReason.Add:
									case ChangeReason.Update:
										{
											L2State.AddOrUpdate(openOrder, openOrder.MapKey);
											break;
										}
									case ChangeReason.Remove:
										{
											L2State.Remove(openOrder.MapKey);
											break;
										}
								}
							}
							try
							{
								postChanges.OnNext(true);
							}
							catch (ObjectDisposedException)
							{
								_logger.Warn("stream was disposed.");
							}
						}).DisposeWith(disposables);
					continue;
				}
				// Needs a non-empty TopicQuery; UnSubscribe applies the same test, so both sides
				// agree on which sources exist.
				if (request.RequestType == "LL2" && !string.IsNullOrEmpty(request.TopicQuery))
				{
					Helper.GetLegacyLevelIIDataFromProvider<IObservableCache<L2Data, string>>(request)
						.Connect()
						.DisposeMany()
						.ObserveOn(scheduler)
						.Subscribe(latest =>
						{
							foreach (Change<L2Data, string> change in latest)
							{
								switch (change.Reason)
								{
									case ChangeReason.Add:
									case ChangeReason.Update:
										{
											L2State.AddOrUpdate(change.Current, change.Current.MapKey);
											break;
										}
									case ChangeReason.Remove:
										{
											L2State.Remove(change.Current.MapKey);
											break;
										}
									case ChangeReason.Refresh:
										break;
									case ChangeReason.Moved:
										break;
								}
							}
							try
							{
								postChanges.OnNext(true);
							}
							catch (ObjectDisposedException)
							{
								_logger.Warn("stream was disposed.");
							}
						}).DisposeWith(disposables);
				}
			}
			// The subject joins the key's composite, so disposing the composite at teardown stops
			// further change sets.
			postChanges.DisposeWith(disposables);
			return observable;
		}

		public TResult GetData<TResult>(IEnumerable<SymbolData> requestInfo)
		{
			// Casts the shared cache; a TResult that is not compatible with
			// IObservableCache<L2Data, string> throws InvalidCastException.
			return (TResult)GetData(requestInfo);
		}

		public bool Initialize(IReadOnlyEndPointManager endPointManager)
		{
			var providerMktMaker = Helper.GetMktMakerDataProvider();
			var providerL2 = Helper.GetMktOrderBookProvider();
			var providerMktBBO10 = Helper.GetMktBBO10DataProvider();
			// When any of the three providers is missing, the method returns false and
			// ConnectionState stays Idle.
			if (providerMktMaker == null || providerL2 == null || providerMktBBO10 == null)
			{
				_logger.Info("{Class} : {Method}, MktMakerDataProvider, MktOrderBookProvider, or MktBBO10DataProvider is null.", "L2DataProvider", "Initialize");
				return false;
			}
			// CombineLatest uses the latest value of each of the three state streams, so a result
			// is produced whenever any of them produces a new value, once all three have one.
			var stateSubs = Observable.CombineLatest(
				 providerMktMaker.ConnectionState, providerL2.ConnectionState, providerMktBBO10.ConnectionState, (x, y, z) =>
				 {
					// Connected and Shutdown need all three to agree; any mix, for example
					// Connected, Connected, Idle, reports Badlink.
					if(x == EndPointState.Connected && y == EndPointState.Connected && z == EndPointState.Connected) return EndPointState.Connected;
					if (x == EndPointState.Shutdown && y == EndPointState.Shutdown && z == EndPointState.Shutdown) return EndPointState.Shutdown;
					return EndPointState.Badlink;
				 });
			// Forwards every combined value into connectionState, and completion or error from the
			// combined stream reaches subscribers as well.
			stateSubs.Subscribe(connectionState);
			return true;
		}

		public void UnSubscribe(IEnumerable<SymbolData> requestInfo)
		{
			lock (query)
			{
				// Materialised once because both the key and the loop below enumerate it.
				var requestInfoList = requestInfo.ToList();
				var queryKey = GenerateKey(requestInfoList);
				_logger.Info("{Class} : {Method}, enerate key : {key}.", "L2DataProvider", "UnSubscribe", queryKey);
				if (string.IsNullOrEmpty(queryKey))
				{
					return;
				}
				// A key that GetData never counted is ignored.
				if (!subscriberCounter.TryGetValue(queryKey, out var count)) return;
				_logger.Debug("{Class} : {Method}, Unsubscribing the data for {key}.", "L2DataProvider", "UnSubscribe", queryKey);
				subscriberCounter.AddOrUpdate(queryKey, count - 1);
				_logger.Info("{Class} : {Method}, Unsubscribed the data for {key}.", "L2DataProvider", "UnSubscribe", queryKey);
				_logger.Debug("{Class} : {Method}, Subscription count of {key} is {count}.", "L2DataProvider", "UnSubscribe", queryKey, count);
				// count is the value before decrementing. With two GetData calls, the first
				// UnSubscribe sees 2, stores 1 and returns, and the second sees 1, stores 0 and
				// tears down. A further call sees 0, stores -1 and returns.
				if (count != 1) return;

				// Mirrors the type dispatch in GetData so each upstream source subscribed there is
				// released.
				foreach (var request in requestInfoList)
				{
					if (request.RequestType == "MKR")
					{
						Helper.UnSubscribeMktMakerQuoteDataFromProvider(request);
					}
					else if (request.RequestType == "MBP")
					{
						Helper.UnSubscribeMktBBO10QuoteDataFromProvider(request);
					}
					else if (request.RequestType == "MBO")
					{
						Helper.UnSubscribeOrderBookDataFromProvider(request);
					}
					else if (request.RequestType == "ODR")
					{
						Helper.UnSubscribeOpenOrderDataFromProvider(request);
					}
					else if (request.RequestType == "LL2" && !string.IsNullOrEmpty(request.TopicQuery))
					{
						Helper.UnSubscribeLegacyL2DataFromProvider(request);
					}
				}

				if (query.ContainsKey(queryKey))
				{
					_logger.Debug("{Class} : {Method}, Disposing the L2data for {key} from cache.", "L2DataProvider", "UnSubscribe", queryKey);
					// Disposing the exposed cache ends it for every caller holding the shared
					// reference.
					query[queryKey]?.Dispose();
					_logger.Info("{Class} : {Method}, Disposed the L2data for {key} from cache.", "L2DataProvider", "UnSubscribe", queryKey);
					_logger.Debug("{Class} : {Method}, Removing the L2data for {key} from cache.", "L2DataProvider", "UnSubscribe", queryKey);
					query.Remove(queryKey);
					_logger.Info("{Class} : {Method}, Removed the L2data for {key} from cache.", "L2DataProvider", "UnSubscribe", queryKey);
				}

				if (queryDisposable.ContainsKey(queryKey))
				{
					_logger.Debug("{Class} : {Method}, Disposing the Composite L2data for {key}.", "L2DataProvider", "UnSubscribe", queryKey);
					// Disposes the upstream subscriptions and the postChanges subject together.
					queryDisposable[queryKey]?.Dispose();
					_logger.Info("{Class} : {Method}, Disposed the Composite L2data for {key}.", "L2DataProvider", "UnSubscribe", queryKey);
					_logger.Debug("{Class} : {Method}, Removing the Composite L2data for {key}.", "L2DataProvider", "UnSubscribe", queryKey);
					queryDisposable.Remove(queryKey);
					_logger.Info("{Class} : {Method}, Removed the Composite L2data for {key}.", "L2DataProvider", "UnSubscribe", queryKey);
				}
			}
		}
	}
}
