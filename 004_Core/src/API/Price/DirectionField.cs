/*
 * Holds one or more directions for a price field and derives gaps, display text, ordering and
 * equality from them. Dir, IsGap, CompareTo and GetHashCode look only at the first direction.
 * Equals, ToPrimitiveObject and ToString use every element.
 */
using System;
using System.Text;

namespace SelreVel.Core.API.Price
{
    /// <summary>
    /// The direction field: which way a price (or a price-unit bar) moved; several directions for a multi-price field.
    /// </summary>
    public sealed class DirectionField : BaseFieldUpdate
    {
        public enum Direction
        {
            /// <summary>
            /// Empty is 0, so a default value reads as a gap. The mixed-case names are aliases of
            /// the same values.
            /// </summary>
            Empty = 0, UP, DOWN, FLAT,
            Up = UP, Down = DOWN, Increasing = UP, Decreasing = DOWN
        }

        public static DirectionField Gap = new DirectionField(Direction.Empty);

        private readonly Direction[] directions;

        public DirectionField(Direction direction) : base(FieldType.DIRECTION)
        {
            this.directions = new Direction[] { direction };
        }

        public DirectionField(Direction[] directions) : base(FieldType.DIRECTION)
        {
            this.directions = directions;
        }

        public Direction Dir
        {
            // An empty array reads as Empty, so such a field is a gap.
            get { return directions.Length > 0 ? directions[0] : Direction.Empty; }
        }

        /// <summary>The direction (of the first value).</summary>
        public Direction DirectionValue
        {
            get { return Dir; }
        }

        public Direction[] Directions
        {
            get { return directions; }
        }

        public override bool IsGap
        {
            // Any field whose first direction is Empty is a gap, not just the shared Gap instance.
            get { return ReferenceEquals(this, Gap) || Dir == Direction.Empty; }
        }

        public override object ToPrimitiveObject()
        {
            if (IsGap)
                return "";
            StringBuilder sb = new StringBuilder();
            foreach (Direction d in directions)
            {
                if (sb.Length > 0)
                    sb.Append(',');
                // UP shows as "+", DOWN as "-", and FLAT or Empty as "=". For example, {UP, DOWN,
                // FLAT} gives "+,-,=".
                sb.Append(d == Direction.UP ? "+" : d == Direction.DOWN ? "-" : "=");
            }
            return sb.ToString();
        }

        public override int CompareTo(object o)
        {
            DirectionField other = o as DirectionField;
            if (other == null)
                return base.CompareTo(o);
            // Orders by the enum value of the first direction (Empty, UP, DOWN, FLAT) and ignores
            // later directions. Fields of other types go to the base ordering.
            return Dir.CompareTo(other.Dir);
        }

        public override bool Equals(object obj)
        {
            DirectionField other = obj as DirectionField;
            if (other == null || other.directions.Length != directions.Length)
                return false;
            for (int i = 0; i < directions.Length; i++)
                if (other.directions[i] != directions[i])
                    return false;
            return true;
        }

        public override int GetHashCode()
        {
            // Uses only the first direction, which equal fields always share, so the hash agrees
            // with Equals.
            return (int)Dir;
        }

        public override string ToString()
        {
            return "Dir:" + string.Join(",", directions);
        }
    }
}
