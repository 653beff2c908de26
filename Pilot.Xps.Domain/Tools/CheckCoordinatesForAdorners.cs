/*
 * Keeps a rotated rectangle on the page by correcting its top-left coordinate one axis at a time.
 * Each method builds the four corners of a desiredSize box at the given top-left and rotates three
 * of them about that top-left point by rotationAngle degrees. It then picks the out-of-page corner
 * farthest from zero on its axis and shifts the top-left so that corner lands on the page edge.
 * CheckX and CheckY repeat the same steps for the horizontal and vertical axes, and neither uses
 * the other's result.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Pilot.Xps.Domain.Tools
{
    static class CheckCoordinatesForAdorners
    {
        /// <summary>
        /// Проверка координат по X
        /// </summary>
        /// <param name="leftTopX">Координата х левого верхнего угла</param>
        /// <param name="leftTopY">Координата y левого верхнего угла</param>
        /// <param name="desiredSize">Размер фигуры</param>
        /// <param name="pageSize">Размер страницы</param>
        /// <param name="rotationAngle">Угол поворота фигуры</param>
        /// <returns>Новую координату х левого верхнего угла</returns>
        public static double CheckX(double leftTopX, double leftTopY, Size desiredSize, Size pageSize, double rotationAngle)
        {
            var leftTop = new Point(leftTopX, leftTopY);
            var leftBottom = new Point(leftTopX, leftTopY + desiredSize.Height);
            var rightTop = new Point(leftTopX + desiredSize.Width, leftTopY);
            var rightBottom = new Point(leftTopX + desiredSize.Width, leftTopY + desiredSize.Height);

            var matrix = Matrix.Identity;
            // Rotating about the top-left leaves that corner where it is, which is why leftTop is
            // used untransformed.
            matrix.RotateAtPrepend(rotationAngle, leftTopX, leftTopY);
            var newLeftBottomPoint = matrix.Transform(leftBottom);
            var newRightTopPoint = matrix.Transform(rightTop);
            var newRightBottomPoint = matrix.Transform(rightBottom);
            // Starts at the origin, so a corner replaces it only when that corner lies outside
            // 0..pageSize.Width and its X is larger in magnitude than the current choice. Among
            // several outside corners, the one with the largest absolute X wins; if none is
            // outside, the input X is returned unchanged.
            var bestPointForLeft = new Point();

            if ((leftTop.X < 0 || leftTop.X > pageSize.Width) && Math.Abs(bestPointForLeft.X) < Math.Abs(leftTop.X))
                bestPointForLeft = leftTop;
            if ((newLeftBottomPoint.X < 0 || newLeftBottomPoint.X > pageSize.Width) && Math.Abs(bestPointForLeft.X) < Math.Abs(newLeftBottomPoint.X))
                bestPointForLeft = newLeftBottomPoint;
            if ((newRightTopPoint.X < 0 || newRightTopPoint.X > pageSize.Width) && Math.Abs(bestPointForLeft.X) < Math.Abs(newRightTopPoint.X))
                bestPointForLeft = newRightTopPoint;
            if ((newRightBottomPoint.X < 0 || newRightBottomPoint.X > pageSize.Width) && Math.Abs(bestPointForLeft.X) < Math.Abs(newRightBottomPoint.X))
                bestPointForLeft = newRightBottomPoint;

            // Worked case with no rotation, page width 100 and box width 30 at X 80: the right
            // corners sit at 110, so leftTopX becomes 100 - (110 - 80) = 70. At X -10, the left
            // corners sit at -10, so leftTopX becomes -10 - (-10) = 0.
            if (bestPointForLeft.X > pageSize.Width)
                leftTopX = pageSize.Width - Math.Abs(bestPointForLeft.X - leftTop.X);
            if (bestPointForLeft.X < 0)
                leftTopX = leftTop.X - bestPointForLeft.X;

            return leftTopX;
        }

        /// <summary>
        /// Проверка координат по Y
        /// </summary>
        /// <param name="leftTopX">Координата х левого верхнего угла</param>
        /// <param name="leftTopY">Координата y левого верхнего угла</param>
        /// <param name="desiredSize">Размер фигуры</param>
        /// <param name="pageSize">Размер страницы</param>
        /// <param name="rotationAngle">Угол поворота фигуры</param>
        /// <returns>Новую координату y левого верхнего угла</returns>
        public static double CheckY(double leftTopX, double leftTopY, Size desiredSize, Size pageSize, double rotationAngle)
        {
            var leftTop = new Point(leftTopX, leftTopY);
            var leftBottom = new Point(leftTopX, leftTopY + desiredSize.Height);
            var rightTop = new Point(leftTopX + desiredSize.Width, leftTopY);
            var rightBottom = new Point(leftTopX + desiredSize.Width, leftTopY + desiredSize.Height);

            var matrix = Matrix.Identity;
            matrix.RotateAtPrepend(rotationAngle, leftTopX, leftTopY);
            var newLeftBottomPoint = matrix.Transform(leftBottom);
            var newRightTopPoint = matrix.Transform(rightTop);
            var newRightBottomPoint = matrix.Transform(rightBottom);
            var bestPointForTop = new Point();

            // Same selection as in CheckX, applied to Y against pageSize.Height.
            if ((leftTop.Y < 0 || leftTop.Y > pageSize.Height) && Math.Abs(bestPointForTop.Y) < Math.Abs(leftTop.Y))
                bestPointForTop = leftTop;
            if ((newLeftBottomPoint.Y < 0 || newLeftBottomPoint.Y > pageSize.Height) && Math.Abs(bestPointForTop.Y) < Math.Abs(newLeftBottomPoint.Y))
                bestPointForTop = newLeftBottomPoint;
            if ((newRightTopPoint.Y < 0 || newRightTopPoint.Y > pageSize.Height) && Math.Abs(bestPointForTop.Y) < Math.Abs(newRightTopPoint.Y))
                bestPointForTop = newRightTopPoint;
            if ((newRightBottomPoint.Y < 0 || newRightBottomPoint.Y > pageSize.Height) && Math.Abs(bestPointForTop.Y) < Math.Abs(newRightBottomPoint.Y))
                bestPointForTop = newRightBottomPoint;

            if (bestPointForTop.Y > pageSize.Height)
                leftTopY = pageSize.Height - Math.Abs(bestPointForTop.Y - leftTop.Y);
            if (bestPointForTop.Y < 0)
                leftTopY = leftTop.Y - bestPointForTop.Y;

            return leftTopY;
        }
    }
}
