/*
 * Holds one invoice record as plain auto-properties: identifiers, amounts, payment breakdown,
 * promotion and call data, and signature and certificate fields. Only Paid and Client raise
 * PropertyChanged when set, so a bound view refreshes just those two, and listeners do not see
 * changes to any other property. No member computes or validates anything, so whoever fills the
 * object must keep totals, change and tax values consistent.
 */
using System;
using System.ComponentModel;

namespace CajaAdicional.Models
{
    public class Invoice : INotifyPropertyChanged
    {
        public int ID { get; set; }
        public int UserID { get; set; }
        public int CajaID { get; set; }
        public string InvoiceCode { get; set; }
		public string Description { get; set; }
        public string Fecha { get; set; }
		public DateTime Date { get; set; }
        public string Time { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Total { get; set; }
        public decimal PriceUnit { get; set; }
        public decimal Impuesto { get; set; }
        public decimal Ganancia { get; set; }
        public string Employee { get; set; }
        /// <summary>
        /// The backing field is public, so assigning _paid directly changes Paid without raising
        /// PropertyChanged. Go through Paid when a view must see the change.
        /// </summary>
        public int _paid;
	    public int Paid {
            get{ return _paid; }
            set { 
                _paid = value;
                OnPropertyChanged("Paid");
            }
        }

        /// <summary>
        /// Returns quietly when no handler is attached, so setting Paid or Client on an unbound
        /// invoice costs only the assignment.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged == null)
                return;
            
            // The name passed must match the property name exactly, because bindings compare it to
            // decide which value to reread.
            PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public decimal Descuento { get; set; }
        public decimal Promocion { get; set; }
        public int CopyNumber { get; set; }
        public bool Ready { get; set; }
        public string Revision { get; set; }
        public int InvoiceType { get; set; }
        public int PayType { get; set; }
        public decimal Payed { get; set; }
        public decimal Change { get; set; }
        public decimal MoneyMN { get; set; }
        public decimal MoneyUSD { get; set; }
        public decimal Credit { get; set; }
        public decimal Voucher { get; set; }
        public decimal Money { get; set; }
        public string UsePromocionCode { get; set; }
        public bool isAbono { get; set; }
        public bool AsAbono { get; set; }
        public bool Status { get; set; }
        public int UbicationID { get; set; }
        public decimal ChangeType { get; set; }
        public string Call_Last { get; set; }
        public string Call_Agend { get; set; }
        public bool Hide { get; set; }
        public bool AmiDomicilio { get; set; }
        public string AmiCode { get; set; }
        public string Items { get; set; }
        public string Moneys { get; set; }
        public bool Facturado { get; set; }
        public string Uuid { get; set; }
		public DateTime CdfiDate { get; set; }
		public string PaymentTerms { get; set; }
        public string PaymentMethod { get; set; }
        public string CfdiSign { get; set; }
        public string SatCertNumber { get; set; }
        public string SatSign { get; set; }
        public string RfcProvCertif { get; set; }
        public string SatOriginal { get; set; }
        public string Factura_id { get; set; }
        /// <summary>
        /// Unlike _paid, this field is private, so Client is the only way to change it and every
        /// change notifies.
        /// </summary>
        private string _client;
        public string Client { 
            get { return _client; }
			set { 
                _client = value;
                OnPropertyChanged("Client");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
