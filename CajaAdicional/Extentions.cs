/*
 * Adds extension methods over inventory items, collections and strings. The price calculation
 * writes its result back into the item as well as returning it. The sort reorders the given
 * collection in place with bubble passes, then hands back a copied list. The count helper finds a
 * cart line by Id and turns its units into a truncated integer. The Base64 helpers default to
 * UTF-8 by delegating to overloads that take an Encoding, and the decoder reports failure through
 * its bool result instead of throwing.
 */
using CajaAdicional.Models;
using System;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Reflection.Emit;

namespace CajaAdicional
{
    public static class Extentions
    {
        public static decimal GetPrice(this Inventario _item)
        {
            // TypeUnit is cast to the enum, and values with no case fall to default, which prices
            // the same as Default. Scaling by 1000 or 100 on both sides leaves Real_Price times
            // Units. For example, 12 per kilo at 0.5 kilos gives (12/1000)*(500) = 6.
            switch ((TypeUnits)_item.TypeUnit)
            {
                case TypeUnits.Default:
                    _item.Price = _item.Real_Price * _item.Units;
                    break;

                case TypeUnits.Kilos:
                    _item.Price = (_item.Real_Price / 1000) * (_item.Units * 1000);
                    break;
                
                case TypeUnits.Litros:
                    _item.Price = (_item.Real_Price / 1000) * (_item.Units*1000);
                    break;
           
                case TypeUnits.Metros:
                    _item.Price = (_item.Real_Price / 100) * (_item.Units * 100);
                    break;

                default:
                    _item.Price = _item.Real_Price * _item.Units;
                    break;
            }

            return _item.Price;
        }

        /// <summary>
        /// Sort a collection
        /// </summary>
        /// <typeparam name="TSource">Included columns</typeparam>
        /// <typeparam name="TKey">Key to order by</typeparam>
        /// <param name="source">Collection to sort</param>
        /// <param name="keySelector">Selector to get the key to order by</param>
        /// <returns></returns>
        public static List<TSource> Sort<TSource, TKey>(this System.Collections.ObjectModel.Collection<TSource> source, Func<TSource, TKey> keySelector)
        {
            Comparer<TKey> comparer = Comparer<TKey>.Default;


            // Each outer pass carries the largest remaining key up to index i. A swap removes rhs
            // and reinserts it at j, behind lhs. Strict > leaves equal keys in their order. For
            // keys [3,1,2], i=2 gives [1,3,2] and then [1,2,3].
            for (int i = source.Count - 1; i >= 0; --i)
            {
                for (int j = 1; j <= i; ++j)
                {
                    TSource rhs = source[j - 1];
                    TSource lhs = source[j];

                    if (comparer.Compare(keySelector(rhs), keySelector(lhs)) > 0)
                    {
                        source.Remove(rhs);
                        source.Insert(j, rhs);
                    }
                }
            }

            // The collection itself is already sorted here, and ToList returns a separate list.
            return source.ToList();
        }

        public static string UpperCaseFirstCharacter(this string text)
        {
            // Null or empty text comes back unchanged. Otherwise only the first character is
            // upper-cased with the current culture, so "hola" becomes "Hola".
            return string.IsNullOrEmpty(text) ? text : string.Format("{0}{1}", text.Substring(0, 1).ToUpper(), text.Substring(1));
        }

        /// <summary>
        /// When AutoSuma is true, the result is Real.Units less the units of the item's cart line,
        /// truncated to an int. Otherwise it is item.Units, and a fractional count such as 2.7
        /// becomes 2.
        /// </summary>
        public static int GetRealCurrentCount(this ObservableCollection<Inventario> items, Inventario Real, Inventario item, bool AutoSuma = true)
        {
            // Null when no cart line has the item's Id.
            Inventario it = items.Where(x => x.Id == item.Id).FirstOrDefault();

            int contAntiguo = (int)Real.Units;

            if (AutoSuma)
            {
                if (item.Inventariar && it != null)
                {
                    // The cast truncates toward zero. Real.Units 10 with a cart line of 2.5 gives
                    // (int)7.5 = 7.
                    contAntiguo = (int)(Real.Units - it.Units);
                }
            }
            else
            {
                if (item != null)
                {
                    contAntiguo = (int)item.Units;
                }
            }


            return contAntiguo;
        }

        public static string ToBase64(this string text)
        {
            return ToBase64(text, Encoding.UTF8);
        }

        public static string ToBase64(this string text, Encoding encoding)
        {
            // Null or empty input is returned as is, not encoded.
            if (string.IsNullOrEmpty(text)) return text;

            byte[] encbuff = encoding.GetBytes(text);
            return Convert.ToBase64String(encbuff);
        }


        public static bool TryParseBase64(this string text, out string decodedText)
        {
            return TryParseBase64(text, Encoding.UTF8, out decodedText);
        }

        public static bool TryParseBase64(this string text, Encoding encoding, out string decodedText)
        {
            if (string.IsNullOrEmpty(text))
            {
                // Null or empty input gives false, and the output is the input itself.
                decodedText = text;
                return false;
            }
            try
            {
                // FromBase64String throws on text that is not valid Base64. The catch turns that,
                // or any other exception, into false with a null output.
                byte[] decbuff = Convert.FromBase64String(text);
                decodedText = encoding.GetString(decbuff);
                return true;
            }
            catch (Exception)
            {
                decodedText = null;
                return false;
            }
        }
    }
}
