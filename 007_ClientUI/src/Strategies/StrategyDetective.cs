/*
 * Works out which known option strategy a set of legs forms by asking every strategy builder in
 * the assembly. The builders are created once, by reflection, when the class is first used. Detect
 * then checks them all in parallel and returns a match, or null.
 */
using Client.UI.Data;
using System.Reflection;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using Client.UI.Strategies;
using System.Threading.Tasks;

namespace Client.UI.Strategies
{
    public static class StrategyDetective
    {
        private static readonly List<OptionStrategyBuilderBase> StrategyBuilders;

        static StrategyDetective()
        {
            StrategyBuilders = new List<OptionStrategyBuilderBase>();
            // Each non-abstract subclass of OptionStrategyBuilderBase is created through its
            // parameterless constructor; a subclass without one makes the type initializer throw.
            var builders = Assembly.GetExecutingAssembly().GetTypes().Where(t => t.IsSubclassOf(typeof(OptionStrategyBuilderBase)) && !t.IsAbstract);

            foreach (var builder in builders)
            {
                var builderInstance = (OptionStrategyBuilderBase)Activator.CreateInstance(builder);
                StrategyBuilders.Add(builderInstance);
            }
        }

        public static OptionStrategyType? Detect(List<ComplexOrder> legs, ComplexLegData equityLeg = null)
        {
            OptionStrategyType? result = null;
            var cts = new CancellationTokenSource();

            try
            {
                Parallel.ForEach(StrategyBuilders, new ParallelOptions { CancellationToken = cts.Token }, (builder, state) =>
                {
                    var strategy = builder.CheckStrategy(legs, equityLeg);

                    if (strategy != null)
                    {
                        result = strategy;
                        // A match cancels the token so pending builders are skipped; the resulting
                        // OperationCanceledException is caught and the stored result is returned.
                        cts.Cancel();
                    }
                });
            }
            catch (OperationCanceledException)
            {
                
            }

            return result;
        }
    }
}
