/*
 * Popup that takes a quantity for one inventory item through its own bindable Item and Units
 * properties. On confirmation it prices a new copy of the item by that quantity, passes it to the
 * main sale page and closes itself.
 */
using System;
using CajaAdicional.Models;
using CajaAdicional.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CajaAdicional.Popups
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BasculaDialogPage :Rg.Plugins.Popup.Pages.PopupPage
	{
		private decimal _units = 0;
		public Inventario Item
		{
			get { return _item; }
			set { _item = value; OnPropertyChanged(nameof(Item)); }
		}

		private Inventario _item;

		public decimal Units
		{
			get { return _units; }
			set { _units = value; OnPropertyChanged(nameof(Units)); }
		}

		public BasculaDialogPage(Inventario item)
		{
			InitializeComponent();
			Item = item;
			this.BindingContext = this;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			TxtUnits.Focus();
		}

		void onUnitsFocus(object sender, FocusEventArgs e)
		{
			// Starting at 0 and spanning the whole text selects the current value, so typing
			// replaces it.
			TxtUnits.CursorPosition = 0;
			TxtUnits.SelectionLength = TxtUnits.Text.Length;
		}

		async void onAction(object sender, EventArgs e)
		{
			Inventario clone = new Inventario();
			clone.Copy(Item);

			// The price scales by quantity, e.g. Price 50, Units 1.5 gives (50/1000)*(1.5*1000) =
			// 75.
			switch ((TypeUnits)clone.TypeUnit)
			{
				case TypeUnits.Kilos:
					clone.Price = (Item.Price / 1000) * (Units * 1000);
					break;
				case TypeUnits.Litros:
					clone.Price = (Item.Price / 1000) * (Units * 1000);
					break;
				case TypeUnits.Metros:
					clone.Price = (Item.Price / 100) * (Units * 100);
					break;
				// Other unit types keep the copied price unchanged.
				default:
					break;
			};

			await MainPage.MainSell.ItemToSell(clone, Units, true);

			await PopupNavigation.Instance.PopAsync(true);

		}
	}
}
