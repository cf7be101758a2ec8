using System;
using System.Diagnostics.CodeAnalysis;
using Client.Communication;
using Client.Providers.Interfaces;
using NLog;

namespace Client.Providers
{
    /// <summary>
    /// All provider should register to this class <see cref="GlobalProvider"/> 
    /// and groups related providers in there associated provider repository 
    /// see <see cref="ProviderRepository"/>.
    /// </summary>
    public class GlobalProvider
    {
        /// <summary>
        /// The provider repository for all global providers.
        /// </summary>
        private ProviderRepository DefaultProviderRepository { get; }

        /// <summary>
        /// lock for the instance.
        /// </summary>
        private static readonly object Lock = new();
        private readonly ILogger _logger = LogManager.GetLogger("ClientProviderLogger");

        private static GlobalProvider _globalProvider;

        /// <summary>
        /// Gets the singleton instance of Global Provider.
        /// </summary>
        [SuppressMessage("Style", "IDE0090:Use 'new(...)'", Justification = "<Pending>")]
        public static GlobalProvider Instance
        {
            get
            {
                // Fast path: once the instance exists it is returned without taking the lock.
                if (_globalProvider != null)
                    return _globalProvider;

                lock (Lock)
                {
                    // Checked again inside the lock because another thread may have created the
                    // instance after the first check, and a second construction would replace it
                    // with an empty repository.
                    if (_globalProvider == null)
                        _globalProvider = new GlobalProvider();
                }

                return _globalProvider;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GlobalProvider"/> class.
        /// </summary>
        public GlobalProvider()
        {
            // False keeps the repository from scanning an assembly at construction, so it holds
            // only providers added through this class.
            DefaultProviderRepository = new ProviderRepository(EndPointManager.Instance, false);
        }

        public IProvider GetProvider(string providerName)
        {
            _logger.Info("{Class} : {Method}, Get provider {ProviderName}.", nameof(GlobalProvider),
                nameof(GetProvider), providerName);
            // The dictionary indexer throws KeyNotFoundException for an unregistered name and
            // ArgumentNullException for a null one.
            return DefaultProviderRepository.Providers[providerName];
        }

        public TResult GetProvider<TResult>(string providerName) where TResult : IProvider
        {
            _logger.Info("{Class} : {Method}, Get provider {ProviderName}.", nameof(GlobalProvider),
                nameof(GetProvider), providerName);
            // Throws InvalidCastException if the provider registered under this name is not a
            // TResult.
            return (TResult)DefaultProviderRepository.Providers[providerName];
        }

        public bool LoadAllProviders(System.Collections.Generic.List<IProvider> allProviders)
        {
            _logger.Info("{Class} : {Method}, Loading all the providers.", nameof(GlobalProvider),
                nameof(LoadAllProviders));
            try
            {
                // Every provider is registered before any is initialized. If initialization fails
                // partway, all of them stay registered.
                foreach (var provider in allProviders)
                    AddProvider(provider);

                // Stops at the first provider whose Initialize returns false, so the ones after it
                // are never initialized.
                foreach (var provider in allProviders)
                    if (!provider.Initialize(EndPointManager.Instance))
                        return false;

                return true;
            }
            catch (Exception exception)
            {
                _logger.Error(exception, exception.Message);
            }

            return false;
        }

        /// <summary>
        /// Adds the provider.
        /// </summary>
        /// <param name="provider">The provider.</param>
        public void AddProvider(IProvider provider)
        {
            _logger.Info("{Class} : {Method}, Adding the providers.", nameof(GlobalProvider), nameof(AddProvider));
            DefaultProviderRepository.AddProvider(provider);
        }

        /// <summary>
        /// Removes the provider.
        /// </summary>
        /// <param name="providerId">The provider.</param>
        public void RemoveProvider(string providerId)
        {
            _logger.Info("{Class} : {Method}, Removing the provider.", nameof(GlobalProvider), nameof(RemoveProvider));
            // Removes only this key. Aliases that point to the same provider keep resolving.
            DefaultProviderRepository.RemoveProvider(providerId);
        }

        public void ClearAllProvider()
        {
            DefaultProviderRepository.RemoveAllProvider();
        }
    }
}
