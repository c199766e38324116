/*
 * Draws a content control as a rounded speech bubble with a triangular pointer. OnRender asks
 * GetBubbleGeometry for a shape built from RenderSize and Padding: the padded inner rectangle with
 * 4-unit rounded corners, united with a triangle whose tip is either a preset spot chosen by
 * BubblePointer or the free BubblePointerLocation. OnCheckParking, when it is attached to a
 * CxPopup or CxDialogWnd, switches the bubble to PointerLocation and aims the tip at the nearest
 * edge of a target element. Both pointer properties are registered as affecting render, so
 * changing either one redraws the shape.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CxControls
{
    public class CxBubble : ContentControl
    {
        /// <summary>
        /// Corner values put the tip on the control's outer corner; the two-word edge values put it
        /// on that outer edge, 30 units in from the padded rectangle's matching corner; Left
        /// centres it on the left edge; PointerLocation uses BubblePointerLocation unchanged; None
        /// draws no pointer.
        /// </summary>
        public enum BubblePointerEnum
        {
            None,
            PointerLocation,
            TopLeftCorner,
            TopLeft,
            TopRight,
            TopRightCorner,
            RightTop,
            RightBottom,
            BottomRightCorner,
            BottomRight,
            BottomLeft,
            BottomLeftCorner,
            LeftBottom,
            LeftTop,
            Left
        }
        static CxBubble()
        {
            // The two pointer properties are registered with AffectsRender, so changing either one
            // runs OnRender again and rebuilds the shape.
            BubbleGeometryProperty = DependencyProperty.Register("BubbleGeometry",
                                        typeof(PathGeometry),
                                        typeof(CxBubble),
                                        new FrameworkPropertyMetadata((PathGeometry)null,
                                            FrameworkPropertyMetadataOptions.AffectsRender));
            // The default of NaN, NaN fails every range test in GetBubbleGeometry, so
            // PointerLocation with no point set draws only the rectangle.
            BubblePointerLocationProperty = DependencyProperty.Register("BubblePointerLocation",
                                        typeof(Point),
                                        typeof(CxBubble),
                                        new FrameworkPropertyMetadata(new Point(double.NaN,double.NaN),
                                            FrameworkPropertyMetadataOptions.AffectsRender));
            BubblePointerProperty = DependencyProperty.Register("BubblePointer",
                                        typeof(BubblePointerEnum),
                                        typeof(CxBubble),
                                        new FrameworkPropertyMetadata(BubblePointerEnum.TopLeftCorner, FrameworkPropertyMetadataOptions.AffectsRender));
            // Points the control at a default style keyed by its own type rather than by
            // ContentControl.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CxBubble), new FrameworkPropertyMetadata(typeof(CxBubble)));
        }

        public static readonly DependencyProperty BubbleGeometryProperty;
        public static readonly DependencyProperty BubblePointerLocationProperty;
        public static readonly DependencyProperty BubblePointerProperty;

        /// <summary>
        /// Fills and outlines the computed shape under a clip set to that same shape. The pen
        /// stroke is centred on the outline, so the clip removes its outer half and only the inner
        /// half stays visible.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            PathGeometry path = GetBubbleGeometry(RenderSize);
            // The visible border is half the pen width, that is BorderThickness.Left + 1; a left
            // thickness of 2 gives a 6-unit pen and a 3-unit visible band.
            Pen outLine = new Pen(BorderBrush, (BorderThickness.Left + 1) * 2);
            // Drawn over the border with no fill; after clipping, a 1-unit white line remains just
            // inside the outline.
            Pen inLine = new Pen(Brushes.White, 2);
            // Pop below removes this clip, so the push and the pop must stay paired.
            dc.PushClip(path);
            dc.DrawGeometry(Background, outLine, path);
            dc.DrawGeometry(null, inLine, path);
            dc.Pop();
        }

        /// <summary>
        /// Builds the outline for a given size. Padding marks out the body rectangle, and the space
        /// between it and the control's edge is where the pointer tip can sit. It returns null when
        /// the size or the padded size is negative, and a plain rounded rectangle when no pointer
        /// applies.
        /// </summary>
        private PathGeometry GetBubbleGeometry(Size siz)
        {
            Point bbPtLoc = BubblePointerLocation;

            Thickness spc = Padding;
            double ctlWid = siz.Width;
            double ctlHit = siz.Height;
            // Inner width and height after padding; for 200x100 with 20 on every side the body is
            // the rectangle (20,20) to (180,80).
            double ctlLer = ctlWid - spc.Left - spc.Right;
            double ctlHer = ctlHit - spc.Top - spc.Bottom;
            if(ctlWid < 0 || ctlHit < 0 || ctlLer<0 || ctlHer < 0)
            {
                return null;
            }
            PathGeometry pGeo = new PathGeometry();

            Rect ctlRect = new Rect(0, 0, ctlWid, ctlHit);
            Rect rectRect = new Rect(spc.Left, spc.Top, ctlLer, ctlHer);

            // 60 / 4 is integer division and gives 15. It serves as the pointer's base width and
            // as the margin kept clear of the body's corners.
            double bbw = 60 / 4;  //Bubble border line width

            // Turns a preset into a tip point. With the 200x100 example, TopLeft gives (20 + 30,
            // 0) = (50, 0) and Left gives (0, 50).
            switch (BubblePointer)
            {
                case BubblePointerEnum.TopLeftCorner:
                    bbPtLoc = ctlRect.TopLeft;
                    break;
                case BubblePointerEnum.TopLeft:
                    bbPtLoc = new Point(rectRect.Left + bbw + bbw, ctlRect.Top);
                    break;
                case BubblePointerEnum.TopRight:
                    bbPtLoc = new Point(rectRect.Right - bbw - bbw, ctlRect.Top);
                    break;
                case BubblePointerEnum.TopRightCorner:
                    bbPtLoc = ctlRect.TopRight;
                    break;
                case BubblePointerEnum.RightTop:
                    bbPtLoc = new Point(ctlRect.Right, rectRect.Top + bbw + bbw);
                    break;
                case BubblePointerEnum.RightBottom:
                    bbPtLoc = new Point(ctlRect.Right, rectRect.Bottom - bbw - bbw);
                    break;
                case BubblePointerEnum.BottomRightCorner:
                    bbPtLoc = ctlRect.BottomRight;
                    break;
                case BubblePointerEnum.BottomRight:
                    bbPtLoc = new Point(rectRect.Right - bbw - bbw, ctlRect.Bottom);
                    break;
                case BubblePointerEnum.BottomLeft:
                    bbPtLoc = new Point(rectRect.Left + bbw + bbw, ctlRect.Bottom);
                    break;
                case BubblePointerEnum.BottomLeftCorner:
                    bbPtLoc = ctlRect.BottomLeft;
                    break;
                case BubblePointerEnum.LeftTop:
                    bbPtLoc = new Point(ctlRect.Left, rectRect.Top + bbw + bbw);
                    break;
                case BubblePointerEnum.LeftBottom:
                    bbPtLoc = new Point(ctlRect.Left, rectRect.Bottom - bbw - bbw);
                    break;
                case BubblePointerEnum.Left:
                    bbPtLoc = new Point(ctlRect.Left, (rectRect.Top + rectRect.Bottom) / 2);
                    break;
                default:
                    // Reached for None and PointerLocation; the centre chosen here is replaced or
                    // ignored by the steps that follow.
                    bbPtLoc = new Point((ctlRect.Left + ctlRect.Right) / 2, (ctlRect.Top + ctlRect.Bottom) / 2);
                    break;
            }
            // PointerLocation takes the stored point as the tip. Every preset writes its computed
            // tip back into the property, so it reports where the tip was last drawn.
            if (BubblePointer == BubblePointerEnum.PointerLocation)
            {
                bbPtLoc = BubblePointerLocation;
            }
            else
            {
                BubblePointerLocation = bbPtLoc;
            }
            // None skips the pointer and returns just the body with 4-unit rounded corners.
            if (BubblePointer == BubblePointerEnum.None || 
                bbPtLoc.X == double.NaN ||
                bbPtLoc.Y == double.NaN
                )
            {
                pGeo.AddGeometry(new RectangleGeometry(rectRect, 4, 4));
                return pGeo;
            }

            // Each branch below builds an open figure that runs from a base point on the body's
            // edge to the tip and then to a second base point; the union with the body closes it.
            PathFigure ptegPointer;
            Point pt1, pt2;

            if (bbPtLoc.X >= rectRect.Left + bbw && bbPtLoc.X <= rectRect.Right - bbw && bbPtLoc.Y < rectRect.Top)  //bubble top
            {
                // Tip above the body and at least 15 in from each side. For (50, 0) the triangle
                // is (42.5, 20) to (50, 0) to (57.5, 20), a 15-wide base centred under the tip.
                Point pt = new Point(bbPtLoc.X - bbw / 2, rectRect.Top);
                pt1 = new Point(bbPtLoc.X, bbPtLoc.Y);
                pt2 = new Point(bbPtLoc.X + bbw / 2, rectRect.Top);
                ptegPointer = new PathFigure(pt, new List<PathSegment>()
                {
                    new PolyLineSegment(new List<Point>()
                    {
                        pt1, pt2
                    }, true)
                }, false);
            }
            else if (bbPtLoc.X >= rectRect.Left + bbw && bbPtLoc.X <= rectRect.Right - bbw && bbPtLoc.Y > rectRect.Bottom) //bubble botton
            {
                // Same as the top case, mirrored: the tip lies below the body, and the base sits
                // on its bottom edge.
                Point pt = new Point(bbPtLoc.X - bbw / 2, rectRect.Bottom);
                pt1 = new Point(bbPtLoc.X, bbPtLoc.Y);
                pt2 = new Point(bbPtLoc.X + bbw / 2, rectRect.Bottom);
                ptegPointer = new PathFigure(pt, new List<PathSegment>()
                {
                new PolyLineSegment(new List<Point>()
                {
                    pt1, pt2
                }, true)
                }, false);
            }
            else if (bbPtLoc.Y >= rectRect.Top + bbw && bbPtLoc.Y <= rectRect.Bottom - bbw && bbPtLoc.X < rectRect.Left)  //bubble left
            {
                // Tip left of the body and at least 15 from its top and bottom. Left in the
                // example gives (20, 42.5) to (0, 50) to (20, 57.5).
                Point pt = new Point(rectRect.Left, bbPtLoc.Y - bbw / 2);
                pt1 = new Point(bbPtLoc.X, bbPtLoc.Y);
                pt2 = new Point(rectRect.Left, bbPtLoc.Y + bbw / 2);
                ptegPointer = new PathFigure(pt, new List<PathSegment>()
                {
                new PolyLineSegment(new List<Point>()
                {
                    pt1, pt2
                }, true)
                }, false);
            }
            else if (bbPtLoc.Y >= rectRect.Top + bbw && bbPtLoc.Y <= rectRect.Bottom - bbw && bbPtLoc.X > rectRect.Right)  //bubble right
            {
                // Mirror of the left case, with the base on the body's right edge.
                Point pt = new Point(rectRect.Right, bbPtLoc.Y - bbw / 2);
                pt1 = new Point(bbPtLoc.X, bbPtLoc.Y);
                pt2 = new Point(rectRect.Right, bbPtLoc.Y + bbw / 2);
                ptegPointer = new PathFigure(pt, new List<PathSegment>()
                {
                    new PolyLineSegment(new List<Point>()
                    {
                        pt1, pt2
                    }, true)
                }, false);
            }
            else if (bbPtLoc.X < rectRect.Left + bbw && bbPtLoc.Y < rectRect.Top + bbw)  // ----On Left Top Corner
            {
                // Tip near the top-left corner, which the edge tests above reject. The base joins
                // the two edges 15 units from the corner: TopLeftCorner in the example gives (35,
                // 20) to (0, 0) to (20, 35).
                Point pt = new Point(rectRect.Left + bbw, rectRect.Top);
                pt1 = new Point(bbPtLoc.X, bbPtLoc.Y);
                pt2 = new Point(rectRect.Left, rectRect.Top + bbw);
                ptegPointer = new PathFigure(pt, new List<PathSegment>()
                {
                    new PolyLineSegment(new List<Point>()
                    {
                        pt1, pt2
                    }, true)
                }, false);
            }
            else if (bbPtLoc.X > rectRect.Right - bbw && bbPtLoc.Y < rectRect.Top + bbw)
            {
                // Top-right corner; the base runs from 15 left of the corner on the top edge to 15
                // down the right edge.
                Point pt = new Point(rectRect.Right - bbw, rectRect.Top);
                pt1 = new Point(bbPtLoc.X, bbPtLoc.Y);
                pt2 = new Point(rectRect.Right, rectRect.Top + bbw);
                ptegPointer = new PathFigure(pt, new List<PathSegment>()
                {
                    new PolyLineSegment(new List<Point>()
                    {
                        pt1, pt2
                    }, true)
                }, false);
            }
            else if (bbPtLoc.X < rectRect.Left + bbw && bbPtLoc.Y > rectRect.Bottom - bbw)
            {
                // Bottom-left corner; the base runs from 15 right of the corner on the bottom edge
                // to 15 up the left edge.
                Point pt = new Point(rectRect.Left + bbw, rectRect.Bottom);
                pt1 = new Point(bbPtLoc.X, bbPtLoc.Y);
                pt2 = new Point(rectRect.Left, rectRect.Bottom - bbw);
                ptegPointer = new PathFigure(pt, new List<PathSegment>()
                {
                new PolyLineSegment(new List<Point>()
                {
                    pt1, pt2
                }, true)
                }, false);
            }
            else if (bbPtLoc.X > rectRect.Right - bbw && bbPtLoc.Y > rectRect.Bottom - bbw)
            {
                // Bottom-right corner; the base runs from 15 left of the corner on the bottom edge
                // to 15 up the right edge.
                Point pt = new Point(rectRect.Right - bbw, rectRect.Bottom);
                pt1 = new Point(bbPtLoc.X, bbPtLoc.Y);
                pt2 = new Point(rectRect.Right, rectRect.Bottom - bbw);
                ptegPointer = new PathFigure(pt, new List<PathSegment>()
                {
                new PolyLineSegment(new List<Point>()
                {
                    pt1, pt2
                }, true)
                }, false);
            }
            else
            {
                // Reached when the tip lies within the body but away from its corner zones, for
                // example (100, 50) in the example, or when a coordinate is NaN.
                ptegPointer = null;
            }

            if (ptegPointer == null)
            {
                pGeo.AddGeometry(new RectangleGeometry(rectRect, 4, 4));
            }
            else
            {
                // The union merges the triangle and the rounded body into one outline, so stroking
                // it leaves no seam where the two meet.
                pGeo.AddGeometry(new CombinedGeometry(GeometryCombineMode.Union,
                        new PathGeometry(new List<PathFigure>() { ptegPointer }),
                        new RectangleGeometry(rectRect, 4, 4)));
            }


            return pGeo;
        }

        [System.ComponentModel.Category("Layout")]
        public PathGeometry BubbleGeometry
        {
            get { return (PathGeometry)GetValue(BubbleGeometryProperty); }
            set { SetValue(BubbleGeometryProperty, value); }
        }
        [System.ComponentModel.Category("Layout")]
        public BubblePointerEnum BubblePointer
        {
            get { return (BubblePointerEnum)GetValue(BubblePointerProperty); }
            set { SetValue(BubblePointerProperty, value); }
        }
        [System.ComponentModel.Category("Layout")]
        public Point BubblePointerLocation
        {
            get { return (Point)GetValue(BubblePointerLocationProperty); }
            set { SetValue(BubblePointerLocationProperty, value); }
        }

        /// <summary>
        /// Aims the pointer at a target element: the Owner of a CxPopup sender or the ParkingTarget
        /// of a CxDialogWnd sender. It compares the two screen rectangles and, when the bubble lies
        /// wholly to one side, points at the middle of the facing edge. The tests run above, below,
        /// left, right, so a bubble that lies diagonally away is treated as above or below. If the
        /// rectangles overlap, nothing changes.
        /// </summary>
        internal void OnCheckParking(object sender, EventArgs e)
        {
            FrameworkElement parkingTarget = null;

            if (sender is CxPopup)
            {
                parkingTarget = ((CxPopup)sender).Owner;
            }
            else if(sender is CxDialogWnd)
            {
                parkingTarget = ((CxDialogWnd)sender).ParkingTarget;
            }
            // Without a loaded target or a presentation source, PointToScreen cannot map the
            // points, so the method leaves the pointer as it is.
            if (parkingTarget == null || !parkingTarget.IsLoaded)
            {
                return;
            }
            PresentationSource thisPS = PresentationSource.FromVisual(this);
            if(thisPS==null)
            {
                return;
            }
            Point thisTL = PointToScreen(new Point(0, 0));
            double thisWidth= ActualWidth;
            double thisHeight = ActualHeight;
            Rect thisRect = new Rect(thisTL.X, thisTL.Y, thisWidth, thisHeight);

            Point targetTL = parkingTarget.PointToScreen(new Point(0, 0));
            double targetWidth = parkingTarget.ActualWidth;
            double targetHeight = parkingTarget.ActualHeight;
            Rect targetRect = new Rect(targetTL.X, targetTL.Y, targetWidth, targetHeight);
            // Shrinks the target by 1 on every side, so a bubble that only touches it or overlaps
            // by under 1 unit still counts as lying outside it.
            targetRect.Inflate(-1, -1);
            // Each tip point is sent through screen coordinates and back into this control's local
            // space, which is the space BubblePointerLocation is drawn in; these start at the
            // target's horizontal and vertical centres.
            double targetMidX= PointFromScreen(parkingTarget.PointToScreen(new Point(targetWidth / 2, 0))).X;
            double targetMidY= PointFromScreen(parkingTarget.PointToScreen(new Point(0,targetHeight / 2))).Y;
            if (thisRect.Bottom <= targetRect.Top)
            {
                // The bubble is above the target, so the tip goes to the middle of the target's
                // top edge.
                targetMidY= PointFromScreen(parkingTarget.PointToScreen(new Point(0,0))).Y;
                BubblePointer = BubblePointerEnum.PointerLocation;
                BubblePointerLocation = new Point(targetMidX, targetMidY);
            }
            else if (thisRect.Top >= targetRect.Bottom)
            {
                // The bubble is below the target, so the tip goes to the middle of the target's
                // bottom edge.
                targetMidY = PointFromScreen(parkingTarget.PointToScreen(new Point(0, targetHeight))).Y;
                BubblePointer = BubblePointerEnum.PointerLocation;
                BubblePointerLocation = new Point(targetMidX, targetMidY);
            }
            else if (thisRect.Right <= targetRect.Left)
            {
                // The bubble is left of the target, so the tip goes to the middle of the target's
                // left edge.
                targetMidX= PointFromScreen(parkingTarget.PointToScreen(new Point(0, 0))).X;
                BubblePointer = BubblePointerEnum.PointerLocation;
                BubblePointerLocation = new Point(targetMidX, targetMidY);
            }
            else if (thisRect.Left >= targetRect.Right)
            {
                // The bubble is right of the target, so the tip goes to the middle of the target's
                // right edge.
                targetMidX= PointFromScreen(parkingTarget.PointToScreen(new Point(targetWidth, 0))).X;
                BubblePointer = BubblePointerEnum.PointerLocation;
                BubblePointerLocation = new Point(targetMidX, targetMidY);
            }
        }
    }
}
