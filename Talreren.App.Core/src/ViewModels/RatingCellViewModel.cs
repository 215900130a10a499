using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Talreren.App.Core.Model;
using Xamarin.Forms;

namespace Talreren.App.Core.ViewModels
{
    /// <summary>
    /// Stars 1..Size (5 when the metadata gives no size); the value is the number of lit stars,
    /// and none lit is an empty value.
    /// </summary>
    public class RatingCellViewModel : FormCellViewModel
    {
        public RatingCellViewModel(MetadataContainer metadata, DataContainer data, Entity entity, MetaFormCell item, FormPageViewModel page) : base(metadata, data, entity, item, page)
        {
        }

        private int Size => item.Size > 0 ? item.Size : 5;

        private int Current
        {
            get { return int.TryParse(value?.Trim(), out var n) ? System.Math.Max(0, System.Math.Min(n, Size)) : 0; }
            set
            {
                Value = value > 0 ? value.ToString() : null;
                RaisePropertyChanged(nameof(Rating));
            }
        }

        /// <summary>
        /// One star per position (Index from 1), lit up to the current rating.
        /// </summary>
        public IEnumerable<WrappedBoolean> Rating => Enumerable.Range(1, Size).Select(i => new WrappedBoolean(i <= Current) { Index = i }).ToList();

        /// <summary>
        /// A tap on the cell adds a star, and after the last one starts again from none.
        /// </summary>
        public ICommand IncrementRating => new Command(() => Current = (Current + 1) % (Size + 1));

        /// <summary>
        /// A tap on a star lights the stars up to it; a tap on the last lit star puts it out.
        /// </summary>
        public ICommand SetRatingCommand => new Command<WrappedBoolean>(star =>
        {
            if (star != null)
            {
                Current = star.Index == Current ? star.Index - 1 : star.Index;
            }
        });
    }
}
