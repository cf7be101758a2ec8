using System;
using System.Collections.Generic;
using System.Linq;
using Client.Communication.Interfaces;
using Client.Global.Extensions;
using Client.Global.Helper;
using Client.Providers.Interfaces;

namespace Client.Providers
{
    /// <summary>
    /// Maps provider IDs and aliases to providers, so one provider can appear under several keys.
    /// </summary>
    public class ProviderRepository
    {
        /// <summary>
        /// Is the all providers flag to load all providers in this assembly.
        /// </summary>
        private readonly bool loadProvidersInCurrentAssembly;

        private readonly Dictionary<string, IProvider> providers;
        private readonly IReadOnlyEndPointManager endPointManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProviderRepository"/> class.
        /// </summary>
        /// <param name="endPointManager">The end point manager.</param>
        /// <param name="loadProvidersInCurrentAssembly">if set to <c>true</c> it will load all the providers
        /// of the current assembly when the repository is created.</param>
        public ProviderRepository(IReadOnlyEndPointManager endPointManager, bool loadProvidersInCurrentAssembly = true)
        {
            this.loadProvidersInCurrentAssembly = loadProvidersInCurrentAssembly;
            this.endPointManager = endPointManager;

            providers = new Dictionary<string, IProvider>();

            if (loadProvidersInCurrentAssembly)
            {
                // Scans the assembly that contains this class, not the caller's.
                LoadProviderFromAssembly(true, new[] { System.Reflection.Assembly.GetExecutingAssembly() });
            }
        }

        /// <summary>
        /// This is the live dictionary seen through a read-only interface, not a copy. Later adds
        /// and removals show through it.
        /// </summary>
        public IReadOnlyDictionary<string, IProvider> Providers => providers;
        public bool LoadAllProviders() 
        { 
            return LoadProviderFromAssembly(true, new[] { System.Reflection.Assembly.GetExecutingAssembly() }); 
        }

        /// <summary>
        /// Loads the provider from  assembly.
        /// </summary>
        /// <param name="areAllProvidersRequired">if set to <c>true</c> [all providers are required].</param>
        /// <param name="assemblies">The assemblies.</param>
        public bool LoadProviderFromAssembly(bool areAllProvidersRequired, params System.Reflection.Assembly[] assemblies)
        {
            var providerTypes = TypeHelper.GetTypeInfosFromAssemblesOfType(assemblies, typeof(IProvider));

            foreach (var providerType in providerTypes)
            {
                // Activator.CreateInstance needs a parameterless constructor on each provider
                // type.
                var provider = Activator.CreateInstance(providerType) as IProvider;

                AddProvider(provider);
            }

            // Initializes every provider in the dictionary, including those added earlier. A
            // provider registered under aliases is initialized once per key. With
            // areAllProvidersRequired false, failures are ignored and the loop always finishes.
            foreach (var provider in providers.Values)
            {
                if (!provider.Initialize(endPointManager) && areAllProvidersRequired)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Adds the provider.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <exception cref="System.ArgumentNullException">provider is null.</exception>
        public void AddProvider(IProvider provider)
        {
            provider.ThrowArgIfNull(nameof(provider));
            // Keyed only by ProviderID. Aliases must be added through AddProviderAliases.
            providers.AddOrUpdate(provider.ProviderID, provider);
        }

        public void AddProviderAliases(IProvider provider, params string[] aliases)
        {
            provider.ThrowArgIfNull(nameof(provider));
            providers.AddOrUpdate(provider.ProviderID, provider);
            foreach (var alias in aliases)
            {
                // Aliases share the key space with provider IDs, so an alias must not equal
                // another provider's ID or alias.
                providers.AddOrUpdate(alias, provider);
            }
        }

        /// <summary>
        /// Removes the provider.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <exception cref="System.ArgumentNullException">provider is null.</exception>
        public void RemoveProvider(IProvider provider)
        {
            provider.ThrowArgIfNull(nameof(provider));
            // Only the ID entry is removed. Alias entries still resolve to the provider.
            providers.RemoveIfExist(provider.ProviderID);
        }

        public void RemoveAllProvider()
        {
            providers.Clear();
        }

        /// <summary>
        /// Removes the provider.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="aliases">The aliases.</param>
        /// <exception cref="System.ArgumentNullException">provider is null.</exception>
        public void RemoveProvider(IProvider provider, params string[] aliases)
        {
            provider.ThrowArgIfNull(nameof(provider));
            providers.RemoveIfExist(provider.ProviderID);

            // The repository does not record which aliases belong to a provider, so the caller
            // must pass them all.
            foreach (var alias in aliases)
            {
                providers.RemoveIfExist(alias);
            }
        }

        public void RemoveProvider(string providerID)
        {
            // If providerID is an alias, the provider stays registered under its ID and other
            // aliases.
            providers.RemoveIfExist(providerID);
        }
    }
}
