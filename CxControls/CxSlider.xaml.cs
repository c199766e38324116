/*
 * A horizontal integer slider drawn on a canvas. CreateScale runs on load and lays out one tick
 * per integer from Min to Max, plus optional number labels. It derives tickStep, the pixel
 * distance between values, from the scale's actual width. The mouse handlers (press and drag on
 * the pointer, click on the scale, wheel) turn pixel positions into values through
 * getValueFromPosition and testVal, and the value changes they make are shown through setPointer.
 * setPointer moves the pointer, updates the displayed number and raises SelectedValue. tickStep
 * stays zero until CreateScale has laid out a scale, so the pointer is not positioned before then.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;

namespace CxControls
{
	public partial class CxSlider : UserControl
	{
		public delegate void ChangeEventCallback(object sender, int value);

		public CxSlider()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Raised from setPointer with the new value, only when the value differs from the number
		/// already displayed in pointValue.
		/// </summary>
		public event ChangeEventCallback SelectedValue;

        public string Label
        {
            get { return label.Content.ToString(); }
            set { label.Content = value; }
        }

        public double LabelLength
        {
            get { return label.Width;  }
            // The width is clamped to 40..120 pixels, and the scale's left margin follows it at
            // width plus 18. Tick spacing depends on the scale's measured width, so it is current
            // only after CreateScale runs again.
            set
            {
                if (value < 40) value = 40;
                if (value > 120) value = 120;
                label.Width = value;
                scale.Margin = new Thickness(value + 18, 0, 10, 0);
            }
        }

        /// <summary>
        /// Pixel x of the first tick inside the scale canvas; getValueFromPosition subtracts it
        /// before dividing by tickStep.
        /// </summary>
        private const int SCALE_MARGIN = 10;

		private int numTicks;
		/// <summary>
		/// Pixels between adjacent values. It is zero until CreateScale has run with a usable
		/// width, and both Value and getValueFromPosition treat zero as "no scale yet".
		/// </summary>
		private int tickStep;
		private int labelStep = 0;
		private int scaleLen;
        /// <summary>
        /// Drag limits for the pointer's left margin, set by CreateScale from the lowest and
        /// highest selectable values.
        /// </summary>
        private int maxPointerPos;
        private int minPointerPos;

        /// <summary>
        /// A step larger than the range Max - Min is reset to 0, which turns number labels off.
        /// </summary>
        public int LabelStep
        {
            get { return labelStep; }
            set {
                labelStep = value;
                if (labelStep > max - min) labelStep = 0;
            }
        }

		private int min = 0;
		private int max = 0;

        public int Min
        {
            get { return min; }
            // Raising Min above Max drags Max up with it, and the Max setter does the reverse, so
            // min never exceeds max. labelStep is rechecked against the new range.
            set
            {
                min = value;
                if (max < min) max = min;
                if (labelStep > max - min) labelStep = 0;
            }
        }

        public int Max
        {
            get { return max; }
            set
            {
                max = value;
                if (min > max) min = max;
                if (labelStep > max - min) labelStep = 0;
            }
        }

        private int val = 0;

        public int Value
        {
            get { return val; }
            // Clamps to Min..Max only; the excluded ends are not applied here as they are in
            // testVal. The pointer is moved only once CreateScale has set tickStep.
            set
            {
                if (value > max) value = max;
                if (value < min) value = min;
                val = value;
                if (tickStep > 0) setPointer();
            }
        }

        /// <summary>
        /// When set, the end value is kept unselectable by the mouse handlers and its label is
        /// drawn in the ribbon colour. CreateScale reads it, so changes show after that runs.
        /// </summary>
        private bool minExcluded = false;

        public bool MinExcluded
        {
            get { return minExcluded; }
            set { minExcluded = value; }
        }

        private bool maxExcluded = false;

        public bool MaxExcluded
        {
            get { return maxExcluded; }
            set { maxExcluded = value; }

        }

        private bool scaleMode = false;

        public bool ScaleMode
        {
            get { return scaleMode; }
            set { scaleMode = value; }
        }

        /// <summary>
        /// pointerPressed marks a drag from the pointer press until the button is released or the
        /// mouse leaves the control. pointerMoved tells pointer_MouseLeftButtonUp whether the press
        /// became a drag, in which case no single step is made.
        /// </summary>
        private bool pointerPressed = false;
        private bool pointerMoved = false;
        /// <summary>
        /// Last mouse x in scale coordinates; each drag move shifts the pointer by the distance
        /// from it.
        /// </summary>
        private int dragXpos;

        /// <summary>
        /// Rebuilds the canvas from scratch, so the drawing reflects Min, Max, LabelStep, the
        /// exclusion flags and the width as of the last call. Example: an actual width of 215 gives
        /// scaleLen 200; with Min 0 and Max 9 there are 10 ticks, tickStep 20, and ticks at x = 10,
        /// 30, ..., 190.
        /// </summary>
        public void CreateScale()
        {
            pointer.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			scale.Children.Clear();
			numTicks = max - min + 1;
            scaleLen = (int)scale.ActualWidth;
            scaleLen -= 15;
            // A scale not yet measured (width 15 or less) leaves tickStep and the pointer as they
            // were.
            if (scaleLen < 1) return;
			int curr = SCALE_MARGIN;
			// Integer division, so leftover pixels stay past the last tick: 200 pixels over 7
			// ticks gives 28 with 4 left over.
			tickStep = scaleLen / numTicks;
			for (int i = 0; i < numTicks; i++) {
                System.Windows.Shapes.Rectangle tick = new System.Windows.Shapes.Rectangle();
				tick.Height = scale.Height;
				tick.Width = 1;
				tick.Stroke = ribbon.Fill;
				Canvas.SetLeft (tick, curr);
				curr += tickStep;
				scale.Children.Add (tick);
			}
			// Labels start at x = 3, one tickStep apart like the ticks. A label is drawn where the
			// value itself, not its offset from Min, is a multiple of labelStep: with Min 3 and
			// LabelStep 5, labels appear at 5, 10 and so on.
			curr = 3;
			for (int i = min; i < max + 1; i++) {
				if (labelStep > 0 && i % labelStep == 0) {
                    Label lab = new Label();
					lab.Height = scale.Height - 8;
					lab.Width = 14;
					lab.Padding = new Thickness(0, 0, 0, 0);
					lab.Background = scale.Background;
                    lab.Foreground = Brushes.White;
					if (minExcluded && i == min) lab.Foreground = ribbon.Fill;
					if (maxExcluded && i == max) lab.Foreground = ribbon.Fill;
					lab.FontSize = 10;
					lab.FontWeight = FontWeights.Bold;
					lab.VerticalContentAlignment = VerticalAlignment.Top;
                    lab.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
					lab.Content = i;
					Canvas.SetLeft(lab, curr);
					Canvas.SetTop(lab, 4);
					scale.Children.Add(lab);
				}
				curr += tickStep;
			}
			// Drag limits skip excluded ends: with Min 0 and MinExcluded, the leftmost reachable
			// position is that of value 1.
			minPointerPos = getPositionFromValue(minExcluded ? min + 1 : min);
			maxPointerPos = getPositionFromValue(maxExcluded ? max - 1 : max);
			// The margin is set here directly because setPointer returns early when the displayed
			// number already equals val, which would leave the pointer at its old pixel position
			// after a relayout.
			pointer.Margin = new Thickness(getPositionFromValue(val), 0, 0, 0);
			setPointer();
		}

		private void CxSlider_Loaded(object sender, RoutedEventArgs e)
		{
			CreateScale();
		}

		/// <summary>
		/// Left margin for the pointer, linear in the value. With a scale left margin of 58, a
		/// 20-pixel pointer, Min 0 and tickStep 20, value 2 gives 58 - 10 + 11 + 40 = 99.
		/// </summary>
		private int getPositionFromValue(int value)
		{
			return (int)scale.Margin.Left - (int)pointer.Width / 2 + 11 + (value - min) * tickStep;
		}

		/// <summary>
		/// Rounds a scale x to the nearest tick: adding half a step before the integer division
		/// puts the cut halfway between ticks. With tickStep 20, Min 0 and x = 45: 45 - 10 + 10 =
		/// 45, and 45 / 20 = 2. The result then goes through testVal.
		/// </summary>
		private int getValueFromPosition(int position)
		{
			if (tickStep <= 0) return val;
			position -= SCALE_MARGIN;
			position += tickStep / 2;
			int value = position / tickStep;
			value += min;
			value = testVal (value);
			return value;
		}

		/// <summary>
		/// Records where a drag starts; the value changes only once UserControl_MouseMove sees
		/// movement.
		/// </summary>
		private void pointer_MouseLeftButtonDown (object sender, MouseButtonEventArgs e)
		{
			pointerPressed = true;
			pointerMoved = false;
			var p = e.GetPosition(scale);
			dragXpos = (int)p.X;
		}

		private void pointer_MouseLeftButtonUp (object sender, MouseButtonEventArgs e)
		{
			var p = e.GetPosition(pointer);
			// A press and release without a drag steps one value toward the clicked half of the
			// pointer, then moves the value off an excluded end. At value 4 of 0..10, releasing on
			// the right half gives 5.
			if (!pointerMoved) {
				if (p.X > pointer.Width / 2) { if (val < max) val++; } else if (val > min) val--;
				if (maxExcluded && val == max) val--;
				if (minExcluded && val == min) val++;
				setPointer ();
			}
			pointerMoved = false;
		}

		/// <summary>
		/// Jumps to the tick nearest the click. Setting pointerMoved keeps
		/// pointer_MouseLeftButtonUp from also treating this press as a one-step click.
		/// </summary>
		private void scale_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			var p = e.GetPosition(scale);
			int oldVal = val;
			val = getValueFromPosition((int)p.X);
			if (oldVal != val) {
				pointerMoved = true;
				setPointer ();
			}
		}

		/// <summary>
		/// The number shown in pointValue doubles as the last reported value. When it already
		/// equals val, the method returns, so the pointer doesn't move and SelectedValue doesn't
		/// fire. Displayed text that doesn't parse counts as 0.
		/// </summary>
		private void setPointer()
		{
			int oVal;
			int.TryParse (pointValue.Content.ToString(), out oVal);
			if (oVal == val) return;
			pointValue.Content = val;
			int pos = getPositionFromValue(val);
			pointer.Margin = new Thickness(pos, 0, 0, 0);
            if (SelectedValue != null)
            {
                SelectedValue(this, val);
            };
		}

		/// <summary>
		/// Clamps to Min..Max, then moves one step inward from an excluded end: with Min 0, Max 10
		/// and MaxExcluded, 12 becomes 10 and then 9.
		/// </summary>
		private int testVal(int val) {
			if (val < min) val = min;
			if (minExcluded && val == min) val++;
			if (val > max) val = max;
			if (maxExcluded && val == max) val--;
			return val;
		}

		/// <summary>
		/// Leaving the control or releasing the button anywhere on it ends any drag.
		/// </summary>
		private void UserControl_MouseLeave(object sender, MouseEventArgs e)
		{
			pointerPressed = false;
		}

		private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			pointerPressed = false;
		}

		/// <summary>
		/// While dragging, the pointer's margin moves by the mouse's shift since the last accepted
		/// event and is kept within minPointerPos..maxPointerPos. The value, by contrast, is taken
		/// from the mouse x itself.
		/// </summary>
		private void UserControl_MouseMove(object sender, MouseEventArgs e)
		{
			if (pointerPressed) {
	            var p = e.GetPosition(scale);

                int dif = (int)p.X - dragXpos;
				if (dif == 0) return;

	            int pos = (int)pointer.Margin.Left + dif;
                if (pos < minPointerPos) pos = minPointerPos;
                if (pos > maxPointerPos) pos = maxPointerPos;

                pointerMoved = true;
                int pVal = getValueFromPosition((int)p.X);
                // Below Min, or on an excluded Min, the move is ignored and dragXpos is not
                // updated, so the next move is measured from the last accepted point.
                if (pVal < min || (pVal == min && minExcluded)) return;

                pointer.Margin = new Thickness (pos, 0, 0, 0);
                dragXpos = (int)p.X;
                val = pVal;
				setPointer ();
			}
		}

		/// <summary>
		/// Each wheel event moves one value, down for a negative Delta; testVal keeps the result in
		/// range and off excluded ends.
		/// </summary>
		private void UserControl_MouseWheel(object sender, MouseWheelEventArgs e)
		{
			if (e.Delta < 0) val--; else val++;
            val = testVal(val);
			setPointer();
		}
	}
}
