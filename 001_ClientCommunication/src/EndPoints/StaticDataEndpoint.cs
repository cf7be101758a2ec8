/*
 * Serves responses from a file that is loaded once. The constructor opens the file read-only, Run
 * deserializes it through ProtocolChannel into an ExpandoObject, and Send looks up the string form
 * of the request key among its top-level members. Send throws until Run has completed. A found
 * member's elements are emitted as TResponse values; a missing key or a failed lookup yields null.
 */
using Client.Communication.Configurations;
using Client.Communication.Interfaces;
using Client.Global.GlobalLog;
using Newtonsoft.Json;
using NLog;
using System.Dynamic;
using System.Reactive.Linq;

namespace Client.Communication.EndPoints
{
    /// <summary>
    /// Static data endpoint.
    /// </summary>
    public class StaticDataEndPoint<TKey, TRequest, TResponse> : ICommunicationEndPoint<TRequest, TResponse>, IDisposable
    {
        private readonly StaticDataEndPointConfiguration<TKey, TRequest> configuration;
        /// <summary>
        /// Opened in the constructor and consumed by Run; disposing the StreamReader there also
        /// closes this stream.
        /// </summary>
        private readonly FileStream fileStream;
        private ExpandoObject data;
        private readonly Dictionary<TKey, IObservable<TResponse>> dataStreams;
        readonly ILogger _logger = LogManager.GetLogger(LogEnum.ClientCommLogger);

        public StaticDataEndPoint(StaticDataEndPointConfiguration<TKey, TRequest> configuration)
        {
            this.configuration = (configuration ?? throw new ArgumentNullException("configuration"));
            try
            {
                dataStreams = new Dictionary<TKey, IObservable<TResponse>>();
                fileStream = new FileStream(configuration.SourceFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
            }
		}

        public void Run()
        {
            // An open failure in the constructor is only logged, so Run is where a missing file
            // surfaces.
            using (var sr = new StreamReader(fileStream))
            {
                data = configuration.ProtocolChannel.Deserialize<ExpandoObject>(sr);
            }
		}

        public IObservable<TResponse> Send(TRequest request)
        {
            if (request == null)
                throw new ArgumentNullException("request");
            if (data == null)
                throw new InvalidOperationException("Endpoint is not started. Please call run first.");

            try
            {
                IDictionary<string, object> _data = data as IDictionary<string, object>;

                // The key is matched as text. Example: a selector returning 42 looks up the member
                // named "42".
                string key = configuration.RequestsKeySelector(request).ToString();
                // The member must be an IEnumerable<object>; any other value makes the as-cast
                // yield null, Cast then throws, and the catch returns null. Cast is lazy, so an
                // element that is not a TResponse only fails when the observable is subscribed.
                return _data.ContainsKey(key) ? (_data[key] as IEnumerable<object>).Cast<TResponse>().ToObservable() : null;
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
                return null;    
            }
        }

		/// <summary>
		/// Untyped overload; the null-conditional keeps a null (key not found) result as null
		/// instead of throwing.
		/// </summary>
		public IObservable<object> Send(object request) => Send((TRequest)request)?.Select(x => (object)x);

		public void Dispose()
        {
            Dispose(isDisposing: true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                fileStream.Close();
                fileStream.Dispose();
            }
        }
    }
}
