/*
 * Validates an option order passed as loosely typed command arguments, asks the user to confirm
 * it, and sends it to the server with booth routing details. SendOptionOrder reads positional
 * arguments and fills an expando dictionary through UIHelper validation. It builds a summary with
 * GetOrderSummary, then passes the reply from SendOrderToServer to UIHelper.ProcessServerResponse.
 * Locate and ETB validation replies go on to ShowandSendLocateRequest, and each exit path returns
 * its own OrderManagerResponse.
 */
using Client.Communication;
using Client.Global.Extensions;
using Client.UI.Data;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Client.Global.CustomCollections;
using Client.UI.ViewModels;
using DevExpress.Mvvm;
using Client.UI.Interfaces;
using NLog;


namespace Client.UI.Managers
{
	public partial class OrderManager
	{
		#region Option

		/// <summary>
		/// Argument layout: [0] the message, [1] the message box service, [2] an optional bool
		/// bReturn that defaults to true, [3] an optional parent, [4] optional extra text, and [5]
		/// and [6] a price override flag and value.
		/// </summary>
		internal OrderManagerResponse SendOptionOrder(CommandInfo commandInfo, bool bMessageBoxshown = false)
		{
			if (commandInfo != null && commandInfo.Args.Length >= 2)
			{
				if (commandInfo.Args[0] is BindableOEMessage optionMessage)
				{
					if (commandInfo.Args[1] is ICustomMessageBoxService messageBox)
					{
						bool bReturn = true;
						bool bPrice = false;
						decimal newPrice = 0;

						if (commandInfo.Args.Length >= 3 && commandInfo.Args[2] is bool)
							bReturn = (bool) commandInfo.Args[2];

						object parent = null;
						if (commandInfo.Args.Length >= 4)
							parent = commandInfo.Args[3];

						string strMessage = "";
						if (commandInfo.Args.Length >= 5)
							strMessage = commandInfo.Args[4]?.ToString();

						// The price override is read only when at least seven arguments exist; a
						// null Args[6] converts to 0.
						if (commandInfo.Args.Length >=7 && commandInfo.Args[5] is bool)
						{
							bPrice = (bool)commandInfo.Args[5];
							newPrice = Convert.ToDecimal(commandInfo.Args[6]);
						}

						IDictionary<string, object> dict = new ExpandoObject();

						// A null or empty result means validation passed; any other text is shown
						// as an error and OrderError is returned.
						string returnString = UIHelper.ValidateFeildsAndFillData(ref dict, BindableOEMessage.properties, optionMessage, bPrice, newPrice, IsOptionOrder: true);
						if (string.IsNullOrEmpty(returnString))
						{
							if (optionMessage.IsOptionTrade)
								optionMessage.DestinationDesc = StaticData.Instance.CmbDestinations[optionMessage.Destination]?.GetValueOrDefault("Name", optionMessage.Account);
							// If the account has no name, the client ID falls back to the
							// destination.
							optionMessage.ClientID = StaticData.Instance.CmbAccounts[optionMessage.Account]?.GetValueOrDefault("Name", optionMessage.Destination);
							string confirmationMessage = "";

							string orderMessage = GetOrderSummary(optionMessage, parent, bPrice, newPrice, null);
							// With extra text, no prior message box and bReturn false, only that
							// text, after two blank lines, is shown for confirmation; otherwise
							// the summary plus the text is shown.
							if(!string.IsNullOrEmpty(strMessage) && !bMessageBoxshown && !bReturn)
							{
								confirmationMessage = "\n\n" + strMessage;
							}
							else
							{
								orderMessage += "\n" + strMessage;
								confirmationMessage=orderMessage;
							}
							// When bReturn is false and there is no extra text, the order is sent
							// without asking; any answer other than Yes yields OrderNotConfirm.
							if ((!bReturn && string.IsNullOrEmpty(strMessage)) || ( messageBox.ShowMessage(confirmationMessage,"Order Confirmation",MessageButton.YesNoCancel,MessageIcon.Question) == MessageResult.Yes))
							{
								dynamic boothDetails = new ExpandoObject();
								// An unknown booth is sent with an empty EndPointName.
								if (StaticData.Instance.CmbBoothList.Contains(optionMessage.BoothID))
								{
									boothDetails.EndPointName = StaticData.Instance.CmbBoothList[optionMessage.BoothID]?.GetValueOrDefault("VtID","");
								}
								else
								{
									boothDetails.EndPointName = "";
								}
								boothDetails.OrderData = dict;
								dynamic rsp = SendOrderToServer(boothDetails);
								// A null or empty reply still returns OrderSuccessfull.
								if (rsp != null && rsp.ToString() != string.Empty)
								{
									ServerResponse serverResponse = UIHelper.ProcessServerResponse(rsp.ToString());
									// An unset reply type is handled the same way as an explicit
									// server error.
									if (serverResponse.ReplyType == default(ENServerReplyType) || serverResponse.ReplyType == ENServerReplyType.SERVER_REPLY_ERROR)
									{
										messageBox.ShowMessage(serverResponse.Message, "Error", MessageButton.OK, MessageIcon.Error);
										return OrderManagerResponse.OrderUnsuccesfull;
									}
									if (serverResponse.Operation == ENServerReplyOperations.OPERATION_LOCATE ||
									    serverResponse.Operation ==
									    ENServerReplyOperations.OPERATION_LOCATE_QUOTE ||
									    serverResponse.Operation ==
									    ENServerReplyOperations.OPERATION_ETB_VALIDATION)
									{
										ShowandSendLocateRequest(messageBox, serverResponse, optionMessage.Symbol, optionMessage.Account, commandInfo, DestinationType.Option);
									}
								}
								return OrderManagerResponse.OrderSuccessfull;
							}
							return OrderManagerResponse.OrderNotConfirm;
						}
						messageBox.ShowMessage(returnString, "Error", MessageButton.OK, MessageIcon.Error);
						return OrderManagerResponse.OrderError;
					}
				}
				// Reached when the first two arguments are not of the expected types.
				_logger.Error("{Class} : {Method}, Invalid Command Argument received. Expecting: {BindableOEMessage}, {ICustomMessageBoxService}.", nameof(OrderManager), nameof(SendOptionOrder), nameof(BindableOEMessage), nameof(ICustomMessageBoxService));
				return OrderManagerResponse.InvalidArgument;
			}
			_logger.Error("{Class} : {Method}, Less Command Argument received.", nameof(OrderManager), nameof(SendOptionOrder));
			return OrderManagerResponse.LessArgument;
		}

		#endregion
    }
}
