using System;
using System.Collections.Generic;
using System.Linq;

using GalaSoft.MvvmLight.Command;

using Talratix.Model;

namespace Talratix.ViewModel.AppInterface.Editor
{
	/// <summary>
	/// A compatibility interface between view models for UIElements
	/// on the page editor.
	/// </summary>
	internal class PageElementEditVM : InterfaceElementVM, IPageElement, IInterfaceElement, ISizeable
	{
		#region IPageElement
		public int XPosition { get { return element.ElementProperties.XPosition; }
			set { element.ElementProperties.XPosition = value; OnPropertyChanged("XPosition"); } }
		public int YPosition { get { return element.ElementProperties.YPosition; }
			set { element.ElementProperties.YPosition = value; OnPropertyChanged("YPosition"); } }
		public virtual int ElementWidth { get { return element.ElementProperties.Width; }
			set { element.ElementProperties.Width = value; OnPropertyChanged("ElementWidth");
				OnPropertyChanged("Width"); } }
		public virtual int ElementHeight { get { return element.ElementProperties.Height; }
			set { element.ElementProperties.Height = value; OnPropertyChanged("ElementHeight");
				OnPropertyChanged("Height"); } }
		public virtual string FriendlyTypeName { get { return ""; } }
		public virtual string Description { get { return ""; } }
		public int PageNumber { get { return element.ElementProperties.PageNumber; }
			set { element.ElementProperties.PageNumber = value; OnPropertyChanged("PageNumber"); } }

		public bool SizeRatioLinked { get { return sizeRatioLinked; }
			// The ratio is captured only when linking is turned on; a later resize keeps it. A
			// zero height gives Infinity or NaN.
			set { sizeRatioLinked = value; if (SizeRatioLinked)
				{ AspectRatio = (double)ElementWidth / (double)ElementHeight; }
			OnPropertyChanged("SizeRatioLinked"); } }
		private bool sizeRatioLinked;
		#endregion

		#region ISize
		public virtual bool RatioLocked { get { return false; } }
		public virtual double AspectRatio { get; set; }
		public virtual ResizeMode ResizeMode { get { return ResizeMode.XY; } }
		protected virtual double MinHeight { get { return 20; } }
		protected virtual double MaxHeight { get { return 1024; } }
		protected virtual double MinWidth { get { return 20; } }
		protected virtual double MaxWidth { get { return 1024; } }
		#endregion
		
		#region Style-specific Properties
		public List<int> AllowedFontSizes { get; } = new List<int> { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 };
		public List<int> AllowedLineWeights { get; }
		#endregion

		public int Height => ElementHeight;
		public int Width => ElementWidth;
		public virtual bool ShowHeight => true;
		public virtual bool ShowWidth => true;
		
		readonly PositionValidator PositionValidationFunc;
		
		public PageElementEditVM(InterfaceElement element, PositionValidator positionValidationFunc)
			: base(element)
		{
			// Subclasses with RatioLocked start linked, capturing the ratio from the element's
			// current size.
			SizeRatioLinked = RatioLocked;

			AllowedLineWeights = new List<int>();
			for (int i = 1; i <= 32; ++i)
			{
				AllowedLineWeights.Add(i);
			}

			PositionValidationFunc = positionValidationFunc;
		}

		public void SetHeight(double height)
		{
			// Start off assuming the dimension being modified is unlocked
			height = MathExt.Clamp(height, MinHeight, MaxHeight);
			var targetWidth = ElementWidth;

			// Rounding happens after clamping, so the value stays an integral amount within the
			// limits.
			height = (int)Math.Round(height);
			if (SizeRatioLinked)
			{
				// Width follows the ratio without its own clamp; the validator and the ratio fit
				// below bound it.
				targetWidth = (int)Math.Round(height * AspectRatio);
			}
			ApplyTargetSize(targetWidth, height);
		}

		public void SetWidth(double width)
		{
			// Start off assuming the dimension being modified is unlocked
			width = MathExt.Clamp(width, MinWidth, MaxWidth);
			var targetHeight = ElementHeight;

			width = (int)Math.Round(width);
			if (SizeRatioLinked)
			{
				targetHeight = (int)Math.Round(width / AspectRatio);
			}
			ApplyTargetSize(width, targetHeight);
		}

		void ApplyTargetSize(double width, double height)
		{
			// Let the validator fit the requested size and position into the page
			var constraints = PositionValidationFunc.Invoke(XPosition, YPosition, width, height);

			// A tolerance of 0.01 avoids refitting for rounding noise; for example, 100x33 against
			// a ratio of 3 is within tolerance.
			if (SizeRatioLinked && !MathExt.Equals(AspectRatio, constraints.Width / constraints.Height, 0.01))
			{
				// The fitted size broke the aspect ratio, so recompute it with the ratio applied
				var newResult = ComputeElementSizeFixedAspectRatio(AspectRatio, constraints.Width, constraints.Height);
				constraints.Width = newResult.Item1;
				constraints.Height = newResult.Item2;
			}

			// Height is set before width, so listeners see a half-updated size between the two
			// notifications.
			ElementHeight = (int)constraints.Height;
			ElementWidth = (int)constraints.Width;

			XPosition = (int)constraints.X;
			YPosition = (int)constraints.Y;
		}

		public void ValidateSize()
		{
			// Re-runs the fit with the current size, for example after the page height shrinks.
			ApplyTargetSize(Width, Height);
		}

		public virtual Tuple<double, double> ComputeElementSize(double newWidth, double newHeight)
		{
			if (SizeRatioLinked)
			{
				return ComputeElementSizeFixedAspectRatio(AspectRatio, newWidth, newHeight);
			}
			newHeight = MathExt.Clamp(newHeight, MinHeight, MaxHeight);
			newWidth = MathExt.Clamp(newWidth, MinWidth, MaxWidth);
			return new Tuple<double, double>(newWidth, newHeight);
		}

		/// <summary>
		/// Given the requested output size, computes a size that respects the given aspect ratio
		/// by shrinking the side that is too long, then clamps it to the min and max element constraints.
		/// </summary>
		/// <returns>New width, new height</returns>
		Tuple<double, double> ComputeElementSizeFixedAspectRatio(double aspectRatio, double newWidth, double newHeight)
		{
			// Doing this calculation may lead to a zero, which is not allowed.
			newHeight = Math.Max(newHeight, 1.0);

			// Example with ratio 2 and a request of 300x100: the request ratio is 3, so the width
			// becomes 200. Clamping afterwards can break the ratio again.
			var ratio = newWidth / newHeight;
			if (ratio > aspectRatio)
			{
				// Too wide
				newWidth = newHeight * aspectRatio;
			}
			else if (ratio < aspectRatio)
			{
				// Too tall
				newHeight = newWidth / aspectRatio;
			}

			newHeight = MathExt.Clamp(newHeight, MinHeight, MaxHeight);
			newWidth = MathExt.Clamp(newWidth, MinWidth, MaxWidth);
			return new Tuple<double, double>(newWidth, newHeight);
		}
	}
}
