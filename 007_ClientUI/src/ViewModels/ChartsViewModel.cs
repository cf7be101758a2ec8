/*
 * Empty view model for a charts view: it holds no state and its constructor does nothing, though
 * DevExpress can still create it as a POCO proxy.
 */
using Client.Communication;
using Client.LibBO.Transactional;
using Client.Providers;
using Client.UI.Data;
using DevExpress.Mvvm.DataAnnotations;
using DynamicData;
using NLog;
using System.Dynamic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Threading;
using System.Reactive.Subjects;
using Client.Providers.Interfaces;

namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class ChartsViewModel
    {

        public ChartsViewModel()
        {

        }
    }
}
