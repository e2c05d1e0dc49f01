/*
 * Shows one combo category as a tappable list and lets the user pick options from it. The
 * constructor copies the category's items into selectable boxes, and taps toggle selection under
 * single-choice or capped multi-choice rules. When the view gets a parent, the prompt and button
 * text are set from the option type and Finish. The next button collects the selected boxes and
 * hands them to ReturnFinish, and close forwards to ReturnClose.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using CajaAdicional.Models;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CajaAdicional.Templates
{
   [XamlCompilation( XamlCompilationOptions.Compile )]
   public partial class ComboTemplate : ContentView, INotifyPropertyChanged
   {
      #region BindableProperties

      mComboCategory _combo;

      public mComboCategory Combo
      {
         get { return _combo; }
         set
         {
            _combo = value;
            OnPropertyChanged( "Combo" );
         }
      }

      /// <summary>
      /// Read only in OnParentSet, so it must be set before the view is attached for the button
      /// title to match.
      /// </summary>
      bool _finish;

      public bool Finish
      {
         get { return _finish; }
         set
         {
            _finish = value;
            OnPropertyChanged( "Finish" );
         }
      }

      string _message;

      public string Message
      {
         get { return _message; }
         set
         {
            _message = value;
            OnPropertyChanged( "Message" );
         }
      }

      string _buttonTitle;

      public string ButtonTitle
      {
         get { return _buttonTitle; }
         set
         {
            _buttonTitle = value;
            OnPropertyChanged( "ButtonTitle" );
         }
      }

      #endregion

      /// <summary>
      /// Holds the selection state: each box is a copy of a category item tagged with the category
      /// id as owner.
      /// </summary>
      ObservableCollection<mComboItemBox> Items = new ObservableCollection<mComboItemBox>( );

      /// <summary>
      /// Rebuilt from Items on every next tap.
      /// </summary>
      ObservableCollection<mComboItemBox> Selecteds = new ObservableCollection<mComboItemBox>( );

      public ComboTemplate( )
      {
         #region Initialize Component

         InitializeComponent( );

         #endregion

         // Binding to this view itself lets the XAML read Combo, Message and ButtonTitle.
         BindingContext = this;
      }

      /// <summary>
      /// The combo and its items collection must be non-null, or the foreach throws.
      /// </summary>
      public ComboTemplate( mComboCategory combo )
      {
         #region Initialize Component

         InitializeComponent( );

         #endregion

         #region Combo Fill

         Combo = combo;

         foreach ( var item in combo.items )
         {
            var itembox = new mComboItemBox( );

            itembox.owner = Combo.id;
            itembox.Copy( item );

            Items.Add( itembox );
         }

         LstItems.ItemsSource = Items;

         #endregion

         BindingContext = this;
      }

      /// <summary>
      /// Option values other than the two handled leave Message unchanged.
      /// </summary>
      protected override void OnParentSet( )
      {
         base.OnParentSet( );

         switch ( (ComboOption)Combo.option )
         {
            case ComboOption.Unica:
                   Message = "Selecciona una opcion.";
                   break;

            case ComboOption.Multiple:
                   Message = $"Selecciona hasta {Combo.max} opcione(s).";
                   break;
         }
         if ( Finish )
         {
            ButtonTitle = $"Finalizar";
         }
         else
         {
            ButtonTitle = $"Siguiente";
         }
      }

      public EventHandler<System.Collections.Generic.List<mComboItemBox>> ReturnFinish;

      void onNext( object sender, EventArgs e )
      {
         // With no subscriber, the tap does nothing, not even validation.
         if ( ReturnFinish != null )
         {
            #region Pick Selecteds

            Selecteds.Clear( );

            foreach ( mComboItemBox item in Items )
            {
               if ( item.select )
               {
                  Selecteds.Add( item );
               }
            }

            #endregion

            // Only single choice requires a selection; multiple choice may finish with none
            // selected.
            if ( (ComboOption)Combo.option == ComboOption.Unica )
            {
               if ( Selecteds.Count == 0 )
               {
                  // The alert is not awaited, and returning here keeps the event from firing.
                  Application.Current.MainPage.DisplayAlert( "Requerido", "Debes seleccionar una opcion para continuar.", "OK" );

                  return;
               }
            }

            #region Call Method

            // ToList passes a separate list, so the next Clear of Selecteds does not empty what
            // subscribers received.
            ReturnFinish(
                         sender,
                         Selecteds.ToList( )
                        );

            #endregion
         }
      }

      void onItemCommand( object sender, ItemTappedEventArgs e )
      {
         mComboItemBox item = e.Item as mComboItemBox;
         if ( item != null )
         {
            switch ( (ComboOption)Combo.option )
            {
               case ComboOption.Unica:
                      {
                         // Clearing every box before selecting the tapped one keeps exactly one
                         // selected, and tapping the current choice leaves it selected.
                         foreach ( mComboItemBox box in Items )
                         {
                            box.select = false;
                         }
                         item.select = true;
                      }
                      break;

               case ComboOption.Multiple:
                      {
                         int selected = 0;
                         if ( Items.Count > 0 )
                         {
                            selected = (
                                        from x in Items
                                        where x.@select
                                        select x
                                       ).Count( );
                         }

                         // At or above the cap, taps can only deselect. With max 2 and one
                         // selected, 1 > 1 is false, so the tap toggles. With two selected, 2 > 1
                         // is true, so tapping an unselected item is ignored. With max 0, 0 > -1
                         // is true, so nothing can be selected.
                         if ( selected > Combo.max - 1 )
                         {
                            if ( item.select )
                            {
                               item.select = false;
                            }
                         }
                         else
                         {
                            item.select = !item.select;
                         }
                      }
                      break;
            }
         }
      }

      public EventHandler<EventArgs> ReturnClose;

      /// <summary>
      /// Raises ReturnClose with the same sender and arguments, and only when a handler is
      /// attached.
      /// </summary>
      void onClose( object sender, EventArgs e )
      {
         if ( ReturnClose != null )
         {
            #region Call Method

            ReturnClose(
                        sender,
                        e
                       );

            #endregion
         }
      }
   }
}
