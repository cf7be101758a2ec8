/*
 * Carries what ModifyPositionViewModel reads when this object becomes its parent: the position to
 * edit or copy, whether this is a modification, whether the form was opened from the portfolio
 * summary, and the firm filter with its account IDs. Its constructor sets none of these.
 */
using AutoMapper;
using Client.Communication.DTOs;
using Client.Global.CustomCollections;
using Client.Global.Extensions;
using Client.LibBO.Transactional;
using Client.UI.Data;
using Client.UI.Interfaces;
using Client.UI.Managers;
using Client.UI.Settings;
using Client.Providers.Utilities;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.UI;
using System.Collections.Generic;


namespace Client.UI.ViewModels
{
    [POCOViewModel]
    public class ModifyPositionWindowViewModel : StateAwareViewModel
    {

        public Position PositionInfo { get; set; }
        public PositionWindowSettings PositionWindowSettings { get; set; }
        public bool IsModify { get; set; }
        public bool IsConfirmationMessageboxAllowed { get; set; }
        public bool IsOpenedFromPortfolioSummary { get; set; }

        public virtual List<string> FirmAccount { get; set; }
        public virtual string FilteredFirm { get; set; }

        public ModifyPositionWindowViewModel()
        {

        }
    }
}
