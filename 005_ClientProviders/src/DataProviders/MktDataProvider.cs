/*
 * Wraps the provider registered as "MktL1Provider" to give one-shot quote snapshots. GetData
 * blocks until the first L1 update and returns its current quote. UnSubscribe is passed through,
 * and Initialize looks up the inner provider and mirrors its connection state.
 */
using System;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Timers;
using System.Reactive;
using System.Dynamic;
using NLog;
using Newtonsoft.Json;
using Client.Communication;
using Client.Communication.Interfaces;
using Client.MktLibBO.BusinessObjects;
using Client.Providers.Interfaces;
using Client.Providers.Utilities;
using Client.Global.Extensions;

namespace Client.Providers.DataProviders
{
    internal class MktDataProvider : IStreamableDataProvider, IStreamableDataProvider<ExpandoObject>
    {
        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");
        private readonly BehaviorSubject<EndPointState> connectionState = new BehaviorSubject<EndPointState>(EndPointState.NotInitialized);

        public IObservable<EndPointState> ConnectionState => connectionState;


        public string ProviderID => "MktProvider";
        private IStreamableDataProvider MktL1Provider;
        public object GetData(ExpandoObject requestInfo)
        {
            try
            {
                // Take(1).Wait() blocks the calling thread until the first CurrentAndUpdated
                // arrives. If the stream ends empty or fails, the exception is caught, logged, and
                // null is returned.
                return ((IDataProvider<ExpandoObject>)MktL1Provider).GetData<IObservable<CurrentAndUpdated<L1QuoteData>>>(requestInfo).Take(1).Wait()!.Current;
            }
            catch (Exception)
            {
                _logger.Error("{Class} : {Method}, {ProviderID} : Data dispose before GetData.", nameof(MktDataProvider), nameof(GetData), ProviderID);
                return null;
            }
        }

        public TResult GetData<TResult>(ExpandoObject requestInfo)
        {
            // A null result cast to a value type TResult throws NullReferenceException.
            return (TResult)GetData(requestInfo);
        }

        public bool Initialize(IReadOnlyEndPointManager endPointManager)
        {
            if (MktL1Provider == null)
            {
                // The lookup runs only while the field is null, but each Initialize call
                // subscribes connectionState again.
                MktL1Provider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider>("MktL1Provider");
                if (MktL1Provider == null)
                {
                    _logger.Error("{Class} : {Method}, MktL1Provider is null.", nameof(MktDataProvider), nameof(Initialize));
                    return false;
                }
            }

            MktL1Provider.ConnectionState.Subscribe(connectionState);

            return true;
        }

        public void UnSubscribe(ExpandoObject requestInfo)
        {
            if (MktL1Provider == null)
            {
                // The lookup here lets UnSubscribe run before Initialize. If it still finds
                // nothing, the next call throws NullReferenceException.
                MktL1Provider = GlobalProvider.Instance.GetProvider<IStreamableDataProvider>("MktL1Provider");
            }
            MktL1Provider.UnSubscribe(requestInfo);
        }
    }
}
