/*
 * Turns decoded server messages into app actions, with one class per message kind and all work
 * done in its constructor; ClientSocket.OnReceived picks the class from the message type and
 * constructs it on the main thread. Most handlers render msg.Data back to JSON text and parse it
 * into model types. They then either pass the result to an open page through a static reference,
 * usually skipping it when that page is not open, or hand it to the pending
 * Globals.client.CallBack and clear it. Reply handlers clear CallBack only after a non-null parse,
 * so a reply that parses to null leaves the handler waiting.
 */
using CajaAdicional.Socket;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CajaAdicional.Socket.Functions
{
    /// <summary>
    /// Shows a server alert. After the user dismisses it, any pending reply handler is released
    /// with two nulls and cleared, so an alert can end a request that was waiting for a reply.
    /// </summary>
    public class onAlert
    {
        public onAlert(WebMessage msg)
        {
            // Posts to the main thread so the dialog work can run in an async lambda, since a
            // constructor cannot await.
            Device.BeginInvokeOnMainThread(async () =>
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                await Task.Delay(100);
                WebAlert item = JsonConvert.DeserializeObject<WebAlert>(msg.Data.ToString());
                if (item != null)
                {
                    // Awaited, so the callback runs only after the alert is closed.
                    await Application.Current.MainPage.DisplayAlert(item.Title, item.Message, "OK");
                    if (Globals.client.CallBack != null)
                    {
                        Globals.client.CallBack(null, null);
                    }
                    Globals.client.CallBack = null;
                }
            });
        }
    }

    public class onCreateOrdenOK
    {
        public onCreateOrdenOK(WebMessage msg)
        {
            // Data.ToString gives the JSON text of the payload; a message with null Data throws
            // here before any callback runs.
            Models.TableOrders item = JsonConvert.DeserializeObject<Models.TableOrders>(msg.Data.ToString());
            if (item != null)
            {
                if (Globals.client.CallBack != null)
                {
                    Globals.client.CallBack(null, item);
                }
                // Cleared even when no handler was set, but only after a non-null parse.
                Globals.client.CallBack = null;
            }
        }
    }

    public class onCreateSellOK
    {
        public onCreateSellOK(WebMessage msg)
        {
            Models.Invoice item = JsonConvert.DeserializeObject<Models.Invoice>(msg.Data.ToString());
            if (item != null)
            {
                if (Globals.client.CallBack != null)
                {
                    Globals.client.CallBack(null, item);
                }
                Globals.client.CallBack = null;
            }
        }
    }

    public class onGetCategories
    {
        public onGetCategories(WebMessage msg)
        {
            System.Collections.Generic.List<Models.Categorias> item = JsonConvert.DeserializeObject<System.Collections.Generic.List<Models.Categorias>>(msg.Data.ToString());
            if (item != null)
            {
                Views.MainPage.MainSell.ReloadCategory(item);
            }
        }
    }

    public class onGetFilterClient
    {
        public onGetFilterClient(WebMessage msg)
        {
            System.Collections.Generic.List<Models.Clients> item = JsonConvert.DeserializeObject<System.Collections.Generic.List<Models.Clients>>(msg.Data.ToString());
            if (item != null)
            {
                if (Globals.client.CallBack != null)
                {
                    Globals.client.CallBack(null, item);
                }
                Globals.client.CallBack = null;
            }
        }
    }

    public class onGetInventary
    {
        public onGetInventary(WebMessage msg)
        {
            System.Collections.Generic.List<Models.Inventario> item = JsonConvert.DeserializeObject<System.Collections.Generic.List<Models.Inventario>>(msg.Data.ToString());
            if (item != null)
            {
                // The page reference is null when the sale page is not open, and the list is then
                // dropped.
                if (Views.MainPage.MainSell != null)
                {
                    Views.MainPage.MainSell.ReloadItems(item);
                }
            }
        }
    }

    public class onGetItemScanner
    {
        public onGetItemScanner(WebMessage msg)
        {
            Models.Inventario item = JsonConvert.DeserializeObject<Models.Inventario>(msg.Data.ToString());
            if (item != null)
            {
                if (Views.MainPage.MainSell != null)
                {
                    // Same call as onItemToSell, so a scanned item and a pushed item reach the
                    // sale page the same way.
                    Views.MainPage.MainSell.ItemToSell(item, 1, false);
                }
            }
        }
    }

    public class onGetMoreInventary
    {
        public onGetMoreInventary(WebMessage msg)
        {
            System.Collections.Generic.List<Models.Inventario> item = JsonConvert.DeserializeObject<System.Collections.Generic.List<Models.Inventario>>(msg.Data.ToString());
            if (item != null)
            {
                if (Views.MainPage.MainSell != null)
                {
                    // GetMoreInventary goes to MoreItems, while GetInventary goes to ReloadItems
                    // on the same page.
                    Views.MainPage.MainSell.MoreItems(item);
                }
            }
        }
    }

    public class onGetNoteAbonos
    {
        public onGetNoteAbonos(WebMessage msg)
        {
            System.Collections.Generic.List<Models.Abonos> item = JsonConvert.DeserializeObject<System.Collections.Generic.List<Models.Abonos>>(msg.Data.ToString());
            if (item != null)
            {
                // Delivered only while the abonos page is open.
                if (Views.AbonosPage.window != null)
                {
                    Views.AbonosPage.window.onAbonos(item);
                }
            }
        }
    }

    public class onGetNotesPending
    {
        public onGetNotesPending(WebMessage msg)
        {
            // The payload is a WebData whose first element is itself the invoice list; for
            // example, Data = [[{...},{...}]] gives two invoices. An empty Data list throws
            // ArgumentOutOfRangeException at index 0.
            WebData item = JsonConvert.DeserializeObject<WebData>(msg.Data.ToString());
            if (item != null)
            {
                System.Collections.Generic.List<Models.Invoice> result = JsonConvert.DeserializeObject<System.Collections.Generic.List<Models.Invoice>>(item.Data[0].ToString());


                if (result != null)
                {
                    if (Views.NotesPendingsPage.window != null)
                    {
                        Views.NotesPendingsPage.window.onNotes(result);
                    }
                }
            }
        }
    }

    public class onGetTable
    {
        public onGetTable(WebMessage msg)
        {

            Models.Tables item = JsonExtensions.FromSafeJson<Models.Tables>(msg.Data.ToString());
            if (item != null)
            {
                if (Views.TablesView.Main != null)
                {
                    Views.TablesView.Main.onGotoTable(item);
                }
            }

        }
    }

    public class onGetTableOrder
    {
        public onGetTableOrder(WebMessage msg)
        {
            // Client and Items arrive as nested JSON and are applied independently. A reply with
            // items but no client reloads the items and leaves the page's current Client
            // unchanged.
            WebTableData result = JsonConvert.DeserializeObject<WebTableData>(msg.Data.ToString());
            System.Collections.Generic.List<Models.Inventario> items = null;
            Models.Clients cli = null;
            if (result != null)
            {
                if (result.Client != null)
                {
                    cli = JsonConvert.DeserializeObject<Models.Clients>(result.Client.ToString());
                }
                if (result.Items != null)
                {
                    items = JsonConvert.DeserializeObject <System.Collections.Generic.List <Models.Inventario>>(result.Items.ToString());
                }
                if (cli != null)
                {
                    if (Views.MainPage.MainSell != null)
                    {
                        Views.MainPage.MainSell.Client = cli;
                    }
                }
                if (items != null)
                {
                    if (Views.MainPage.MainSell != null)
                    {
                        Views.MainPage.MainSell.ReloadSellItems(items);
                    }
                }
            }
        }
    }

    public class onGetTables
    {
        public onGetTables(WebMessage msg)
        {
            // The table list goes to the tables view if it is open, and the same reply also closes
            // a new-table dialog left on top of the popup stack.
            System.Collections.Generic.List<Models.Tables> item = JsonConvert.DeserializeObject<System.Collections.Generic.List<Models.Tables>>(msg.Data.ToString());
            if (item != null)
            {
                if (Views.TablesView.Main != null)
                {
                    Views.TablesView.Main.ReloadItems(item);
                }
                // Queued to the main thread because popup navigation is UI work; any error from
                // the popup stack is swallowed.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        // The count check guards the Count - 1 index on an empty stack. Only a
                        // NewTableDialogPage on top is closed, never one lower down.
                        if (global::Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                        {
                            if (global::Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack[global::Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count - 1] is Popups.NewTableDialogPage)
                            {
                                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
                            }
                        }
                    }
                    catch (Exception)
                     {
                    }
                });
            }
        }
    }

    public class onItemToSell
    {
        public onItemToSell(WebMessage msg)
        {
            Models.Inventario item = JsonExtensions.FromSafeJson<Models.Inventario>(msg.Data.ToString());
            if (item != null)
            {
                if (Views.MainPage.MainSell != null)
                {
                    Views.MainPage.MainSell.ItemToSell(item, 1, false);
                }
            }
        }
    }

    public class onLogout
    {
        public onLogout(WebMessage msg)
        {
            // Data is not read; the logout message alone triggers the move to the login page.
            Device.BeginInvokeOnMainThread(async () =>
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                await Task.Delay(100);
                if (Views.LoginPage.Instance == null)
                {
                    var view = new Views.LoginPage();
                    await Application.Current.MainPage.Navigation.PushAsync(view);
                }


            });
        }
    }

    public class onPrint
    {
        public onPrint(WebMessage msg)
        {
            // Invoice, Business, Client and Abonos are each parsed from nested JSON. If any of
            // them is null or fails to parse, the exception is swallowed and nothing prints.
            // Historial is not read.
            WebPOSPrint item = JsonConvert.DeserializeObject<WebPOSPrint>(msg.Data.ToString());
            if (item != null)
            {
                try
                {
                    Models.Invoice invoice = JsonConvert.DeserializeObject<Models.Invoice>(item.Invoice.ToString());
                    Models.Business biz = JsonConvert.DeserializeObject<Models.Business>(item.Business.ToString());
                    Models.Clients cli = JsonConvert.DeserializeObject<Models.Clients>(item.Client.ToString());
                    System.Collections.Generic.List<Models.Abonos> abonos = JsonConvert.DeserializeObject<System.Collections.Generic.List<Models.Abonos>>(item.Abonos.ToString());

                    Print.PrintInvoice print = new Print.PrintInvoice(invoice, biz, cli, abonos);
                    print.Print(false);
                }
                catch (Exception)
                {

                }
            }
        }
    }

    /// <summary>
    /// Passes the parsed client to the pending reply handler, as onSetUpdateClient does.
    /// </summary>
    public class onSetNewClient
    {
        public onSetNewClient(WebMessage msg)
        {
            Models.Clients item = JsonConvert.DeserializeObject<Models.Clients>(msg.Data.ToString());
            if (item != null)
            {
                if (Globals.client.CallBack != null)
                {
                    Globals.client.CallBack(null, item);
                }
                Globals.client.CallBack = null;
            }
        }
    }

    public class onSetUpdateClient
    {
        public onSetUpdateClient(WebMessage msg)
        {
            Models.Clients item = JsonConvert.DeserializeObject<Models.Clients>(msg.Data.ToString());
            if (item != null)
            {
                if (Globals.client.CallBack != null)
                {
                    Globals.client.CallBack(null, item);
                }
                Globals.client.CallBack = null;
            }
        }
    }

    public class onTableUpdate
    {
        public onTableUpdate(WebMessage msg)
        {
            // Reloads the tables view like onGetTables, but without closing the new-table dialog.
            System.Collections.Generic.List<Models.Tables> item = JsonConvert.DeserializeObject<System.Collections.Generic.List<Models.Tables>>(msg.Data.ToString());
            if (item != null)
            {
                if (Views.TablesView.Main != null)
                {
                    Views.TablesView.Main.ReloadItems(item);
                }
            }
        }
    }

    public class onWebLoginOK
    {
        /// <summary>
        /// Reads the positional payload: [0] environment number, [1] user, [2] places, [3] flag for
        /// OnlyTableEmployer. For example, Data = [2, {user}, [], true] gives environment 2, clears
        /// Places and sets the flag to true. Fewer than three elements throw before CallBack is
        /// cleared.
        /// </summary>
        public onWebLoginOK(WebMessage msg)
        {
            WebData item = JsonConvert.DeserializeObject<WebData>(msg.Data.ToString());
            if (item != null)
            {
                int environment = JsonConvert.DeserializeObject<int>(item.Data[0].ToString());
                Models.Users user = JsonConvert.DeserializeObject<Models.Users>(item.Data[1].ToString());
                System.Collections.Generic.List<Models.Places> places = JsonConvert.DeserializeObject<System.Collections.Generic.List<Models.Places>>(item.Data[2].ToString());
                try
                {
                    // A missing or non-boolean fourth element is caught and leaves the stored
                    // setting unchanged. A JSON true renders as "True", which bool.Parse accepts.
                    Helpers.Settings.OnlyTableEmployer = bool.Parse(item.Data[3].ToString());
                }
                catch { }
                if (places != null)
                {
                    // Places is replaced, not merged; null places leaves the old list.
                    Views.TablesView.Places.Clear();
                    foreach (var place in places)
                    {
                        Views.TablesView.Places.Add(place);
                    }
                }

                if (user != null)
                {
                    if (Globals.client.CallBack != null)
                    {
                        // Unlike other replies, the environment goes in the sender slot and the
                        // user in the data slot.
                        Globals.client.CallBack(environment, user);

                    }
                }
                // Cleared whenever the envelope parses, even if user was null and the handler was
                // never called.
                Globals.client.CallBack = null;
            }
        }
    }
}
