/*
 * Filters a list of any type by comparing one named property of each item, through reflection,
 * against a value using a symbol from the symbol repository. The available symbols and the
 * comparison itself both come from that repository, and getInstance supplies MockSymbolRepository.
 */
using Model.Abstract;
using Model.Entities;
using Model.Mock;
using System.Collections.Generic;
using System.Linq;

namespace Controller.FaseII
{
    public class FilterSymbolController<T>
    {
        private ISymbolRepository symbolRepository;

        public FilterSymbolController(ISymbolRepository symbolRepository)
        {
            this.symbolRepository = symbolRepository;
        }

        public List<Symbol> getSymbols()
        {
            var data = symbolRepository.getAll();
            return data.ToList();
        }

        /// <summary>
        /// Only the first item is checked for the property. If the list is empty, its first item is
        /// null, or that item's type lacks propName, the result is an empty list. Otherwise every
        /// item is read by reflection; a null item, or one whose type lacks the property, passes
        /// null to compare. Items are kept in source order.
        /// </summary>
        public List<T> applyFilter(List<T> source, Symbol symbol, string propName, string value)
        {
            var result = new List<T>();
            var itemFoundInSource = source.FirstOrDefault();

            if (itemFoundInSource?.GetType().GetProperty(propName) != null)
            {
                foreach (var item in source)
                {
                    var complex = item?.GetType()?.GetProperty(propName)?.GetValue(item, null);
                    if (this.symbolRepository.compare(symbol, value, complex))
                    {
                        result.Add(item);
                    }

                }

            }

            return result;
        }

        public static FilterSymbolController<T> getInstance()
        {
            var repo = new MockSymbolRepository();
            return new FilterSymbolController<T>(repo);
        }
    }
} 
