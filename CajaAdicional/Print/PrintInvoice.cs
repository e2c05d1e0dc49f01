/*
 * Formats a sale note as plain text and sends it to a receipt printer through a series of awaited
 * Printer calls, so the paper shows lines in the order the calls are made. The constructor gathers
 * the invoice, business, client and payment list, and parses the invoice's JSON Items into line
 * items. Print checks the printer and business setup, then prints the header, the client block and
 * each line item through PrintItem or PrintCombo. It ends with totals through PrintTotal, the
 * footer and a CODE128 barcode. Every column width depends on Settings.Printer80mm, which chooses
 * between wide and narrow paper layouts.
 */
namespace CajaAdicional.Print
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Models;
    using global::CajaAdicional.Bluetooth;
    using global::CajaAdicional.Helpers;
    using Newtonsoft.Json;
    using Application = Xamarin.Forms.Application;

    #endregion

    public class PrintInvoice
    {
        private readonly Invoice invoice;
        private readonly Business business;
        private readonly Clients client;
        /// <summary>
        /// Line items, parsed once here from invoice.Items and walked in order by Print.
        /// </summary>
        private readonly List<Inventario> historial;
        /// <summary>
        /// Payments, summed and listed only when the invoice's Paid value is 0.
        /// </summary>
        private readonly List<Abonos> abonos;
        

        /// <summary>
        /// The invoice and client must not be null here, because invoice.Items and client.ID are
        /// read right away.
        /// </summary>
        public PrintInvoice(Invoice _invoice, Business _businnes, Clients _client, List<Abonos> abonos)
        {
            invoice = _invoice;
            business = _businnes;
            client = _client;
            historial = JsonConvert.DeserializeObject<List<Inventario>>(invoice.Items);
            this.abonos = abonos;

            // A client ID of 0 has its printed name replaced by a generic greeting.
            if (client.ID == 0)
            {
                client.Name = "Apreciado Cliente";
            }
        }

        /// <summary>
        /// With isAbono true, the totals, payment details, status and description are skipped, but
        /// the footer and barcode still print. The three setup checks run before anything is sent,
        /// so a failed check shows an alert and prints nothing.
        /// </summary>
        public async Task Print(bool isAbono = false)
        {
            // Running sum of per-item discounts, added to the invoice-level discount for the
            // totals block.
            var descuento = 0m;
            var Direccion = "";
            var telefono = "";
            var cRFC = "";
            var NoteType = "";

            if (Globals.ios_device == null && Globals.droid_device == null)
            {
                await Application.Current.MainPage.DisplayAlert("Punto de Venta",
                    $"No se ha establecido una impresora.", "Aceptar");
                return;
            }

            if (business.Footer == "")
            {
                await Application.Current.MainPage.DisplayAlert("Punto de Venta",
                    $"Debes colocar primero una nota de pie en la configuración de negocio.", "Aceptar");
                return;
            }

            if (business.Name == null || business.Owner == null || business.Direction == null)
            {
                await Application.Current.MainPage.DisplayAlert("Punto de Venta",
                    $"Para imprimir notas de venta es necesario rellenar la información de los datos del negocio.", "Aceptar");
                return;
            }

            await Printer.Alignment(TEXTALIGNMENT.Left);
            
            await Printer.PrintText(business.Name + "\n");

            if (invoice == null)
                return;

            // A CopyNumber of 0 labels the note as the original, and any other value prints as a
            // copy number.
            if (invoice.CopyNumber == 0) NoteType = " [ORIGINAL]\n";
            else
                NoteType = $" COPIA: [{invoice.CopyNumber}]\n";

            var regimen = string.Empty;
            if (!string.IsNullOrEmpty(business.Fiscal) && business.ShowRegimen)
                regimen = "\n" + business.Fiscal;

            var owner = "";
            if(business.ShowOwner)
                owner = business.Owner + "\n";

            var rfc = "";
            if (business.ShowRFC)
                rfc = "RFC: " + business.Rfc + "\n";

            await Printer.PrintText(owner + rfc + business.Direction + "\n" + business.Estado + "\nZip: " + business.Zip + " , Tel: " + business.Phone + regimen + "\n");

            var paid = string.Empty;
            // A Paid value of 4 leaves out the note code line entirely.
            if (invoice.Paid != 4)
                paid = "\nNota: " + invoice.InvoiceCode + NoteType;

            var Employee = "";
            // Without the note line, the employee starts a line of its own after the time.
            if (invoice.Employee != "")
                Employee = (invoice.Paid == 4 ? "\n" : "") + "Empleado: " + invoice.Employee;

            await Printer.PrintText("Fecha: " + invoice.Date.ToString(Strings.FormatDate) + ", " + invoice.Date.ToString(Strings.FormatTime)
                                                      + paid + Employee + "\n" + Separador());


            if (!string.IsNullOrEmpty(client.RFC)) cRFC = "\nRFC:  "
                     + client.RFC;
            if (!string.IsNullOrEmpty(client.Direcction)) Direccion = "\n" + client.Direcction;

            if (!string.IsNullOrEmpty(client.Phone)) telefono = "\nTel:  "
                     + client.Phone;

            await Printer.PrintText("Nombre: " + client.Name + cRFC + Direccion + telefono + "\n" + Separador());

            foreach (var item in historial)
            {

                if (item.TypeUnit == (int)TypeUnits.ComboBox)
                {
                    await PrintCombo(item);
                }
                else
                {
                    await PrintItem(item);
                }

                // Right-aligns the per-item discount to 40 or 30 columns. For example, on 80 mm
                // paper, "Descuento" is 9 characters and "-$5.00" is 6, so 25 spaces are added to
                // reach 40.
                if (item.Descuento > 0)
                {
                    var pr = "Descuento";
                    var spaceLength = string.Empty;
                    int spaceMax = 38;
                    var total = string.Format("-{0:C}", item.Descuento);
                    if (Settings.Printer80mm)
                    {
                        spaceMax = 40;
                    }
                    else
                    {
                        spaceMax = 30;
                    }
                    for (int j = pr.Length + total.Length; j < spaceMax; j++)
                        spaceLength += " ";

                    await Printer.PrintText(pr + spaceLength + total);
                }

                descuento += item.Descuento;
            }

            await Printer.PrintText(Separador());

            var SubTotal = "";
            var iTax = "";
            var Descuento = "";
            var iTotal = "";
            var _Status = "";
            var Promocion = "";

            SubTotal = string.Format("{0:C}", invoice.SubTotal);
            iTax = string.Format("{0:C}", invoice.Impuesto);
            // The printed discount is the invoice's own discount plus the per-item sum. So it is
            // shown when either part is positive.
            Descuento = string.Format("-{0:C}", invoice.Descuento + descuento);
            iTotal = string.Format("{0:C}", invoice.Total);
            Promocion = string.Format("-{0:C}", invoice.Promocion);
            // Paid is used directly as an index, so it must fall within Strings.InvoiceStatus.
            _Status = Strings.InvoiceStatus[invoice.Paid];

            if (!isAbono)
            {
                await PrintTotal("SubTotal", SubTotal);
                await PrintTotal("I.V.A", iTax);
                if (invoice.Descuento > 0 || descuento > 0)
                    await PrintTotal("Descuento", Descuento, true);
                if (invoice.Promocion > 0)
                    await PrintTotal("Promocion", Promocion, true);
                await PrintTotal("Total", iTotal, true);
                if (invoice.Paid == 0)
                {
                    await Printer.PrintText(Separador());
                    // Payed only decides whether these lines appear. The amounts come from the
                    // abonos sum, so abonos must not be null when Paid is 0.
                    if (invoice.Total > 0 && invoice.Payed < invoice.Total)
                    {
                        var recibido = abonos.Sum(x => x.Total);
                        await PrintTotal("Recibido", string.Format("{0:C}", recibido));
                        await PrintTotal("Faltante", string.Format("{0:C}", invoice.Total - recibido));
                    }
                    if(abonos.Count > 0)
                    {
                        await Printer.PrintText(Separador());
                        foreach (var abono in abonos)
                        {
                            await PrintTotal(abono.Date.ToString(Strings.FormatDate), string.Format("{0:C}", abono.Total));
                        }
                    }
                }
                // Change is printed only for a Paid value of 1 with a non-negative amount.
                if (invoice.Paid == 1 && invoice.Change >= 0)
                    await PrintTotal("Cambio", string.Format("{0:C}", invoice.Change));
                await Printer.PrintText(Separador() + "\nEstado: " + _Status + "\n" + Separador());
                if (invoice.Description != "")
                    await Printer.PrintText(" " + invoice.Description + "\n" + Separador());
            }
            await Printer.PrintText(business.Footer + "\n");
            await Printer.NewLine();
            await Printer.Alignment(TEXTALIGNMENT.Center);
            // The barcode encodes the invoice code with an "N" prefix, centered, and alignment is
            // reset to left afterwards.
            await Printer.CodeBar("N" + invoice.InvoiceCode, 80, 3, BARCODE.CODE128);
            await Printer.Alignment(TEXTALIGNMENT.Left);
            await Printer.NewLine();
            await Printer.NewLine();
            await Printer.NewLine();
            await Printer.NewLine();
            // Adds a one-second pause after the last line is sent and before the task completes.
            await Task.Delay(1000);
        }

        /// <summary>
        /// Pads between title and price so the price ends at column 45 on 80 mm paper or column 32
        /// otherwise. For example, "Total" (5) and "$120.00" (7) on narrow paper get 32 − 12 = 20
        /// spaces. If the text is already wider, no padding is added and the line simply runs
        /// longer.
        /// </summary>
        private async Task PrintTotal(string title, string price, bool isTotal = false)
        {
            var sentence = string.Empty;
            var spaceLength = string.Empty;
            int spaceMax = 45 - title.Length - price.Length;
            if (Settings.Printer80mm)
            {
                spaceMax = 45 - title.Length - price.Length;
            }
            else
            {
                spaceMax = 32 - title.Length - price.Length;
            }
            for (int i = 0; i < spaceMax; i++)
                spaceLength += " ";

            sentence = title + spaceLength + price;

            if (!isTotal)
            {
                await Printer.PrintText(sentence);
            }
            else
            {
                await Printer.PrintText(sentence);
            }
        }

        /// <summary>
        /// Prints the description on one line, then a row with the quantity, the unit price and the
        /// line amount, with an optional note after it.
        /// </summary>
        private async Task PrintItem(Inventario item)
        {
            var sentence = string.Empty;
            var txt = string.Empty;
            var rgt = string.Empty;
            var MaxType = 23;
            var Price = string.Format("{0:C}", item.Real_Price);
            var Importe = "";
            // The amount comes from the unit type. Default uses the stored Price as is. Kilos and
            // Litros treat Real_Price as a price per 1000 units of UnitPeso, so a Real_Price of 80
            // with a UnitPeso of 500 gives 80 / 1000 × 500 = 40. Any other type multiplies
            // Real_Price by Units.
            switch ((TypeUnits)item.TypeUnit)
            {
                case TypeUnits.Default:
                    Importe = string.Format("{0:C}", item.Price);
                    break;
                case TypeUnits.Kilos:
                    Importe = string.Format("{0:C}", (item.Real_Price / 1000) * item.UnitPeso);
                    break;
                case TypeUnits.Litros:
                    Importe = string.Format("{0:C}", (item.Real_Price / 1000) * item.UnitPeso);
                    break;
                default:
                    Importe = string.Format("{0:C}", item.Real_Price * item.Units);
                    break;
            }

            if (Settings.Printer80mm)
            {
                MaxType = 30;
            }
            else
            {
                MaxType = 23;
            }
             var description = item.Description;

            if (description.Length > MaxType)
                description = description.Substring(0, MaxType);

            if (description.Length < MaxType)
            {
                var spaceLength = string.Empty;
                for (int i = description.Length; i < MaxType; i++)
                    spaceLength += " ";

                description += spaceLength;
            }

            // Units is never printed; only its five-character length shifts where the price column
            // starts.
            var Units = "     ";
            var Maximo = 38;
            if (Settings.Printer80mm)
            {
                Maximo = 40;
            }
            else
            {
                Maximo = 30;
            }

            var priceString = "";
            switch ((TypeUnits)item.TypeUnit)
            {
                case TypeUnits.Default:
                    priceString = $"{item.Units}";
                    break;
                case TypeUnits.Kilos:
                    // The weight that prices the line, in grams or ml.
                    priceString = $"{item.UnitPeso}g";
                    break;
                case TypeUnits.Litros:
                    priceString = $"{item.UnitPeso}ml";
                    break;
                default:
                    priceString = $"{item.Units}";
                    break;
            }

            // Pads the quantity so the unit price starts near the middle of the row. On narrow
            // paper (Maximo 30) with quantity "2", i runs from 6 to 14, giving 9 spaces, so the
            // price starts at column 10.
            for (int i = Units.Length + priceString.Length; i < Maximo / 2; i++)
                txt += " ";

            // Pads so the amount ends at Maximo. Continuing the example, "2" plus 9 spaces plus
            // "$10.00" is 16 characters. With an amount of "$20.00", i runs from 16 to 23, adding
            // 8 spaces for a 30-character row.
            for (int i = priceString.Length + txt.Length + Price.Length; i < Maximo - Importe.Length; i++)
                rgt += " ";

            sentence = priceString + txt + Price + rgt + Importe;

            await Printer.PrintText(item.Description);
            await Printer.PrintText(sentence);
            // The item note prints on its own line in brackets, only when it is not empty.
            if (!string.IsNullOrEmpty(item.Nota))
                await Printer.PrintText($" [{item.Nota}]\n");
        }

        /// <summary>
        /// Prints the combo as a whole-number count times its description, then each sub-item name
        /// indented by one space, then the combo price right-aligned.
        /// </summary>
        private async Task PrintCombo(Inventario item)
        {
            var subitems = new List<mComboItemBox>();
            await Printer.PrintText($"{(int)item.Units} * {item.Description}");

            if(!string.IsNullOrEmpty(item.Items))
            {
                // Items is base64-decoded first. If the decoded text does not parse as a JSON
                // list, the raw Items string is tried as JSON. If both attempts throw, the list
                // stays empty and no sub-items print.
                var sub = Globals.Base64Decode(item.Items);

                if (!string.IsNullOrEmpty(sub))
                {
                    try
                    {
                        subitems = JsonConvert.DeserializeObject<List<mComboItemBox>>(sub);
                    }
                    catch (Exception)
                    {
                        try
                        {
                            subitems = JsonConvert.DeserializeObject<List<mComboItemBox>>(item.Items);
                        }
                        catch (Exception)
                        {

                        }
                    }

                    // Deserializing JSON "null" returns null rather than throwing, so this swaps
                    // it for an empty list before the loop.
                    if(subitems == null)
                    {
                        subitems = new List<mComboItemBox>();
                    }

                    foreach (var element in subitems)
                    {
                        await Printer.PrintText($" {element.name}");
                    }
                }
            }

            var Maximo = 38;
            if (Settings.Printer80mm)
            {
                Maximo = 40;
            }
            else
            {
                Maximo = 30;
            }

            var price = string.Format("{0:C}", item.Price);
            var spaceLength = string.Empty;

            // Right-aligns the price to Maximo columns. For example, "$120.00" (7) on 80 mm paper
            // gets 40 − 7 = 33 leading spaces.
            for (int i = 0; i < Maximo - price.Length; i++)
                spaceLength += " ";

            await Printer.PrintText(spaceLength+price);
        }

        /// <summary>
        /// Returns a longer dash rule for 80 mm paper and a shorter one otherwise. It is used to
        /// close each block of the note.
        /// </summary>
        private string Separador()
        {
            if (Settings.Printer80mm)
            {
                return "------------------------------------------------";
            }
            
           return "--------------------------------";
        }
    }
}
