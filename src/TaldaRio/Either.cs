using System;

namespace TaldaRio
{
    /// <summary>
    /// Holds either a Left value (by convention the error or the other case) or a Right value.
    /// Match hands the value to the function for its side.
    /// </summary>
    public class Either<L, R>
    {
        private readonly bool isLeft;
        private readonly L left;
        private readonly R right;

        private Either(bool isLeft, L left, R right)
        {
            this.isLeft = isLeft;
            this.left = left;
            this.right = right;
        }

        public static Either<L, R> Left(L value)
        {
            return new Either<L, R>(true, value, default(R));
        }

        public static Either<L, R> Right(R value)
        {
            return new Either<L, R>(false, default(L), value);
        }

        public void Match(Action<L> onLeft, Action<R> onRight)
        {
            if (isLeft)
            {
                onLeft(left);
            }
            else
            {
                onRight(right);
            }
        }

        public X Match<X>(Func<L, X> onLeft, Func<R, X> onRight)
        {
            return isLeft ? onLeft(left) : onRight(right);
        }
    }
}
