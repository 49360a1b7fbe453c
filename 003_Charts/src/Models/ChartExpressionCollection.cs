namespace SelreVel.Charts.Models
{
    using SelreVel.Collections.ObjectModel;
    using SelreVel.Core.API.Instruments;
    using SelreVel.Windows.Media;

    /// <summary>
    /// Represents a collection of <see cref="ChartExpression"/>s.
    /// </summary>
    public class ChartExpressionCollection : ObservableKeyedCollection<IInstrument, ChartExpression>
    {
        private int firstColor;
        private bool useColor;
        private StudyColors colors = new StudyColors();

        /// <summary>
        /// Initializes a new instance of the ChartExpressionCollecion class.
        /// </summary>
        public ChartExpressionCollection()
        {
        }

        /// <summary>
        /// When implemented in a derived class, extracts the key from the specified element.
        /// </summary>
        /// <param name="item">The element from which to extract the key.</param>
        /// <returns>The key for the specified element.</returns>
        protected override IInstrument GetKeyForItem(ChartExpression item)
        {
            // The instrument is the key, so lookups by instrument return the expression built on
            // it.
            return item.Instrument;
        }

        /// <summary>
        /// Inserts an element into the ObservableKeyedCollection&lt;TKey, TValue&gt; at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="item">The object to insert.</param>
        protected override void InsertItem(int index, ChartExpression item)
        {
            base.InsertItem(index, item);
            // Every insert recolors the whole collection because positions shift. Each element
            // gets colors[firstColor + its index].
            this.SetColorsImpl();
        }

        /// <summary>
        /// Removes the element at the specified index of the ObservableKeyedCollection&lt;TKey, TValue&gt;.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove.</param>
        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);

            // Only a drop to one element triggers recoloring, so with useColor false the last
            // expression loses its color. With two or more left, the remaining elements keep the
            // colors they already had.
            if (this.Count == 1)
            {
                this.SetColorsImpl();
            }
        }

        /// <summary>
        /// Gets or sets the first color from which to assign display colors.
        /// </summary>
        public int FirstColor
        {
            get { return this.firstColor; }
            set
            {
                if (this.firstColor != value)
                {
                    this.firstColor = value;
                    base.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("FirstColor"));
                }

                // This runs even when the value is unchanged, so assigning the same value still
                // reapplies colors. SetColors relies on this.
                this.SetColorsImpl();
            }
        }

        /// <summary>
        /// Gets or sets whether to use the display colors.
        /// </summary>
        public bool UseColor
        {
            get { return this.useColor; }
            set
            {
                if (this.useColor != value)
                {
                    this.useColor = value;
                    // Changing this does not recolor; the new value takes effect on the next
                    // insert, the drop to one element, or a FirstColor assignment.
                    base.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("UseColor"));
                }
            }
        }

        /// <summary>
        /// Sets the colors of elements of the collection.
        /// </summary>
        /// <param name="useColor">Indicates whether to use the display colors.</param>
        /// <param name="firstColor">Index from which to assign colors.</param>
        /// <returns>The number of colors.</returns>
        public int SetColors(bool useColor, int firstColor)
        {
            // This writes the field directly, so no UseColor change notification is raised. The
            // FirstColor assignment below then applies the colors.
            this.useColor = useColor;
            // When colors are off, the start index resets to 0.
            this.FirstColor = useColor ? firstColor : 0;

            return this.Count;
        }

        private void SetColorsImpl()
        {
            // Colors apply when useColor is set or when more than one expression shares the chart.
            // Only a single expression with useColor false stays uncolored. Example: firstColor 2
            // with three items gives colors[2], colors[3] and colors[4].
            if (this.useColor || this.Count > 1)
            {
                var clr = this.firstColor;

                foreach (var cs in this)
                {
                    cs.Color = this.colors[clr++];
                    cs.UseColor = true;
                }
            }
            else
            {
                foreach (var cs in this)
                {
                    cs.UseColor = false;
                }
            }
        }
    }
}
