using ExtensionMethods;
using Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;

namespace EPFDPrepare
{
	/// <summary>
	/// Draws a map of the masks over a selectable range of orbital planes: one row per plane,
	/// one column per satellite number, and in each cell the id of the mask that covers it.
	/// The image can be saved as a PNG file.
	/// </summary>
	public class MaskMapViewModel : ViewModelBase
	{
		/// <summary>
		/// Minimum size (in pixels) of an orbit-satellite cell in the rendered image.
		/// </summary>
		private const int MinCellSize = 18;

		/// <summary>
		/// Padding (in pixels) added to the mask id text to get the cell size.
		/// </summary>
		private const int CellPadding = 8;

		/// <summary>
		/// Font size of every text in the rendering: axis numbers, mask ids and the legend.
		/// </summary>
		private const int LabelFontSize = 8;

		// Maximum number of plane rows drawn in one image.
		private const int MaxRowsPerImage = 400;

		private readonly System.Windows.Window main;

		/// <summary>
		/// One entry for every orbital plane, in ascending order of the orbit id.
		/// </summary>
		private readonly IList<OrbitItem> allOrbits;

		/// <summary>
		/// The masks drawn on the map.
		/// </summary>
		private readonly IList<MaskItemDetailed> masks;

		/// <summary>
		/// File name suggested to the save dialog when the user saves the rendered image.
		/// </summary>
		private readonly string defaultFileName;

		private readonly string headerBase;

		private byte[] _pngBytes;
		private int _startOrbit;
		private int _endOrbit;
		private string _rangeInfo;

		public string Header { get; private set; }

		public BitmapImage MapImage { get; private set; }

		public int StartOrbit
		{
			get { return _startOrbit; }
			set
			{
				_startOrbit = value;
				OnPropertyChanged("StartOrbit");
			}
		}

		public int EndOrbit
		{
			get { return _endOrbit; }
			set
			{
				_endOrbit = value;
				OnPropertyChanged("EndOrbit");
			}
		}

		/// <summary>
		/// Describes the exact range actually drawn on the image
		/// (e.g. "Showing orbits 7-16 (10 of 20 planes)" or a warning that the range was
		/// limited to 400 rows).
		/// </summary>
		public string RangeInfo
		{
			get { return _rangeInfo; }
			set
			{
				_rangeInfo = value;
				OnPropertyChanged("RangeInfo");
			}
		}

		public System.Windows.Input.ICommand SaveCommand { get; set; }
		public System.Windows.Input.ICommand CloseCommand { get; set; }
		public System.Windows.Input.ICommand RenderCommand { get; set; }

		public MaskMapViewModel(System.Windows.Window _main, IList<OrbitItem> _orbits, IList<MaskItemDetailed> _masks, string header, string _defaultFileName = null)
		{
			// Captured here because the view model is built on the UI thread, so later work can
			// post back to it.
			this.uiSynchronizationContext = System.Threading.SynchronizationContext.Current;
			this.main = _main;
			this.ControlsEnabled = true;
			// Sorting by OrbitID keeps the "first N planes" in the constructor and the range
			// filter in ascending plane order.
			allOrbits = _orbits.OrderBy(o => o.OrbitID).ToList();
			masks = _masks;
			headerBase = header;
			Header = headerBase;
			defaultFileName = string.IsNullOrWhiteSpace(_defaultFileName) ? "mask_map.png" : _defaultFileName;
			SaveCommand = new RelayCommand(Save);
			CloseCommand = new RelayCommand(Close);
			RenderCommand = new RelayCommand(_ => Render());

			// Start with the first MaxRowsPerImage planes (or fewer if there are fewer planes).
			if (allOrbits.Count > 0)
			{
				_startOrbit = allOrbits.First().OrbitID;
				// Picks the last id among the first MaxRowsPerImage planes; with 3 planes this is
				// index 2, with 1000 planes index 399.
				_endOrbit = allOrbits[Math.Min(allOrbits.Count, MaxRowsPerImage) - 1].OrbitID;
			}

			// With no planes Render returns at once, so MapImage stays null and RangeInfo stays
			// unset.
			Render();
		}

		/// <summary>
		/// The orbital planes within the selected range, ascending, capped at MaxRowsPerImage.
		/// </summary>
		/// <param name="capped">Gets set to true when the view was limited to MaxRowsPerImage rows.</param>
		private List<OrbitItem> VisibleOrbits(out bool capped)
		{
			// Start and end may be typed in either order; the range is normalised so that 20-7
			// behaves like 7-20.
			int lo = Math.Min(StartOrbit, EndOrbit);
			int hi = Math.Max(StartOrbit, EndOrbit);
			// The range is by orbit id, not by position, so ids missing from the sequence simply
			// produce fewer rows.
			var rows = allOrbits.Where(o => o.OrbitID >= lo && o.OrbitID <= hi).ToList();
			capped = rows.Count > MaxRowsPerImage;
			// Take keeps the lowest ids, so a capped view always begins at the start of the range.
			return capped ? rows.Take(MaxRowsPerImage).ToList() : rows;
		}

		/// <summary>
		/// True when the mask covers the given orbit and satellite: it covers all orbits,
		/// the whole orbit, or the satellite is among the ones selected on that orbit.
		/// </summary>
		private static bool Covers(OrbitMask m, int orbId, int satId)
		{
			if (m == null)
			{
				return false;
			}
			if (m.all_orbits)
			{
				return true;
			}

			// A whole-orbit entry covers every satellite number on that plane, including ones the
			// plane does not have.
			if (m.OrbitsSatsComplete != null && m.OrbitsSatsComplete.Contains(orbId))
			{
				return true;
			}

			List<int> sats;
			// A plane key with a null or empty list covers nothing.
			if (m.OrbitsSatsSelected != null && m.OrbitsSatsSelected.TryGetValue(orbId, out sats) && sats != null
				&& sats.Contains(satId))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Draws the orbit-satellite-mask grid image (header row with the satellite numbers, plane rows with the orbit numbers,
		/// one cell per orbit-satellite combination, a legend for:
		/// white = no mask, a black cell with the mask id = one mask covers it, a red cell = overlapping masks, orange = no satellite)
		/// and stores its PNG bytes so it can be shown and saved.
		/// </summary>
		private void Render()
		{
			if (allOrbits.Count == 0)
			{
				return;
			}

			bool capped;
			List<OrbitItem> rows = VisibleOrbits(out capped);
			if (rows.Count == 0)
			{
				RangeInfo = "No orbital planes in the selected range.";
				return;
			}

			// rows is non-empty here, so First and Last are safe.
			int firstOrbit = rows.First().OrbitID;
			int lastOrbit = rows.Last().OrbitID;
			// Writing back the drawn bounds snaps the inputs to ids that actually exist; a typed
			// 5-9999 over planes 7-20 becomes 7-20.
			StartOrbit = firstOrbit;
			EndOrbit = lastOrbit;
			RangeInfo = capped
				? string.Format("Showing {0} of {1} planes (limited to {2} at a time): orbits {3}-{4}. Adjust the range to see more.",
					rows.Count, allOrbits.Count, MaxRowsPerImage, firstOrbit, lastOrbit)
				: string.Format("Showing orbits {0}-{1} ({2} of {3} planes).",
					firstOrbit, lastOrbit, rows.Count, allOrbits.Count);

			// This counts plane rows, not satellites; it sets the grid height.
			int rowCount = rows.Count;
			int maxSatNumber = rows.Count == 0 ? 0 : rows.Max(o => o.SatNumber);
			// Keeps at least one column so the grid and the step loop never work with zero width.
			if (maxSatNumber < 1)
			{
				maxSatNumber = 1;
			}

			using (System.Drawing.Font labelFont = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, LabelFontSize))
			{
				using (System.Drawing.Bitmap measure = new System.Drawing.Bitmap(1, 1))
				{
					using (System.Drawing.Graphics mgfx = System.Drawing.Graphics.FromImage(measure))
					{
						// Size cells from the widest mask id, but never below the minimum cell size.
						int maxMaskId = masks.Count == 0 ? 1 : masks.Max(m => m.MaskID);
						System.Drawing.SizeF maskLabelSize = mgfx.MeasureString(maxMaskId.ToString(), labelFont);
						// Using the larger of width and height keeps cells square even for a
						// one-digit id.
						int maskTextSize = (int)Math.Ceiling(Math.Max(maskLabelSize.Width, maskLabelSize.Height));
						// Example: an id that measures 14 px gives 14 + 8 = 22 px; one that
						// measures 8 px gives 16, raised to 18.
						int cell = Math.Max(MinCellSize, maskTextSize + CellPadding);
						int satCellSize = cell;
						int maxOrbNumber = rows.Count == 0 ? 0 : rows.Max(o => o.OrbitID);
						// Room for the widest orbit number plus a margin, never less than 36 px.
						int leftMargin = Math.Max(36, (int)Math.Ceiling(mgfx.MeasureString(maxOrbNumber.ToString(), labelFont).Width) + 14);
						int axisLabelHeight = (int)Math.Ceiling(mgfx.MeasureString("X", labelFont).Height) + 10;
						int gap = cell + 6;
						int legendHeight = 26;
						int gridWidth = maxSatNumber * satCellSize;
						int gridHeight = rowCount * cell;
						int legendWidth = 132 // the four swatches and the gaps between the labels
							+ (int)Math.Ceiling(mgfx.MeasureString("not assigned", labelFont).Width)
							+ (int)Math.Ceiling(mgfx.MeasureString("mask ID", labelFont).Width)
							+ (int)Math.Ceiling(mgfx.MeasureString("conflict (2+ masks)", labelFont).Width)
							+ (int)Math.Ceiling(mgfx.MeasureString("no satellite", labelFont).Width);
						// The image is as wide as the grid or the legend, whichever is wider, plus
						// 12 px on the right.
						int imageWidth = leftMargin + Math.Max(gridWidth, legendWidth) + 12;
						int imageHeight = axisLabelHeight + gap + gridHeight + legendHeight + 8;

						// Only every numberStep-th satellite number is drawn, so that the numbers don't overlap.
						int numberStep = 1;
						int satNumberWidth = (int)Math.Ceiling(mgfx.MeasureString(maxSatNumber.ToString(), labelFont).Width);
						// Example: 18 px cells and a 20 px wide number need 18 * step >= 24, so
						// step becomes 2 and every other number is drawn.
						while (satCellSize * numberStep < satNumberWidth + 4)
						{
							numberStep++;
						}

						// An image larger than GDI+ can handle (very long plane range and/or many satellites)
						// cannot even be created as a Bitmap, so answer with a warning instead of an exception.
						System.Drawing.Bitmap image;
						try
						{
							// GDI+ throws for zero, negative or too-large sizes; the catch below
							// turns that into a message.
							image = new System.Drawing.Bitmap(imageWidth, imageHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
						}
						catch (Exception)
						{
							RangeInfo = string.Format("The selected range is too large to draw ({0} x {1} px). ", imageWidth, imageHeight)
								+ "Please choose a smaller start/end orbit range.";
							// The previous MapImage and _pngBytes are kept, so Save still writes
							// the last good image.
							return;
						}

						// Disposes the bitmap once it has been drawn and encoded to PNG.
						using (image)
						{
							using (System.Drawing.Graphics gfx = System.Drawing.Graphics.FromImage(image))
							{
								// Draw the grid as plain pixel rectangles, without anti-aliasing.
								using (System.Drawing.Font font = new System.Drawing.Font(System.Drawing.FontFamily.GenericSansSerif, LabelFontSize))
								using (System.Drawing.Pen blackPen = new System.Drawing.Pen(System.Drawing.Color.Black))
								using (System.Drawing.SolidBrush whiteBrush = new System.Drawing.SolidBrush(System.Drawing.Color.White))
								using (System.Drawing.SolidBrush blackBrush = new System.Drawing.SolidBrush(System.Drawing.Color.Black))
								using (System.Drawing.SolidBrush redBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(210, 40, 40)))
								using (System.Drawing.SolidBrush noSatBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(204, 102, 0)))
								using (System.Drawing.Pen gridPen = new System.Drawing.Pen(System.Drawing.Color.FromArgb(150, 150, 150)))
								{
									gfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
									gfx.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
									gfx.Clear(System.Drawing.Color.White);
									System.Drawing.StringFormat centered = new System.Drawing.StringFormat
									{
										Alignment = System.Drawing.StringAlignment.Center,
										LineAlignment = System.Drawing.StringAlignment.Center
									};

									gfx.DrawString("orbit ↓   /   satellite →", font, blackBrush, 4, 4);

									int gridLeft = leftMargin;
									int gridTop = axisLabelHeight + gap;

									// Column header: the satellite number of each column (every numberStep-th, and the last).
									for (int sat = 1; sat <= maxSatNumber; sat++)
									{
										// Draws numbers 1, 1+step, 1+2*step and always the last
										// one, so the right edge is always labelled.
										if ((sat - 1) % numberStep != 0 && sat != maxSatNumber)
										{
											continue;
										}

										System.Drawing.RectangleF numberRect = new System.Drawing.RectangleF(
											gridLeft + (sat - 1) * satCellSize, axisLabelHeight, satCellSize, cell);
										gfx.DrawString(sat.ToString(), font, blackBrush, numberRect, centered);
									}

									// One row per visible orbital plane, labelled with its orbit number.
									for (int r = 0; r < rowCount; r++)
									{
										OrbitItem orbit = rows[r];
										int rowTop = gridTop + r * cell;
										System.Drawing.RectangleF labelRect = new System.Drawing.RectangleF(0, rowTop, gridLeft - 4, cell);
										gfx.DrawString(orbit.OrbitID.ToString(), font, blackBrush, labelRect,
											new System.Drawing.StringFormat { Alignment = System.Drawing.StringAlignment.Far, LineAlignment = System.Drawing.StringAlignment.Center });

										// One column per satellite number; a satellite missing on this plane gets a no-satellite cell.
										for (int satNumber = 1; satNumber <= maxSatNumber; satNumber++)
										{
											int cellLeft = gridLeft + (satNumber - 1) * satCellSize;
											System.Drawing.Rectangle cellRect = new System.Drawing.Rectangle(cellLeft, rowTop, satCellSize, cell);

											// A missing satellite is shown as no-satellite even if
											// a mask covers the plane; coverage is not checked for
											// it.
											if (!orbit.SatelliteExists(satNumber))
											{
												gfx.FillRectangle(noSatBrush, cellRect);
												gfx.DrawRectangle(gridPen, cellRect);
												continue;
											}

											// the masks that cover this plane and satellite
											List<int> coveringMaskIds = new List<int>();
											// Every mask is tested for every cell, so the cost
											// grows with rows x satellites x masks.
											foreach (MaskItemDetailed m in masks)
											{
												if (Covers(m._mask_orbit, orbit.OrbitID, satNumber))
												{
													coveringMaskIds.Add(m.MaskID);
												}
											}

											if (coveringMaskIds.Count == 0)
											{
												gfx.FillRectangle(whiteBrush, cellRect); // not assigned
											}
											else if (coveringMaskIds.Count == 1)
											{
												gfx.FillRectangle(blackBrush, cellRect);
												gfx.DrawString(coveringMaskIds[0].ToString(), font, whiteBrush, cellRect, centered);
											}
											else
											{
												// No id is drawn in a conflict cell, so which masks
												// overlap cannot be read from the image.
												gfx.FillRectangle(redBrush, cellRect); // conflict between two or more masks
											}

											gfx.DrawRectangle(gridPen, cellRect);
										}
									}

									int legendTop = gridTop + gridHeight + 6;
									DrawLegendSwatch(gfx, font, blackPen, whiteBrush, blackBrush, redBrush, noSatBrush, centered, gridLeft, legendTop);
								}
							}

							using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
							{
								image.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
								// The PNG bytes are kept so Save writes exactly the image on
								// screen.
								_pngBytes = ms.ToArray();
							}
						}
					}
				}
			}

			// Raised by hand because MapImage has a private setter with no notification of its
			// own.
			MapImage = LoadBitmap(_pngBytes);
			OnPropertyChanged("MapImage");
		}

		/// <summary>
		/// Draws the four legend swatches (empty cell, a cell holding the mask id, a red conflict cell,
		/// an orange no-satellite cell), each followed by its label.
		/// </summary>
		private static void DrawLegendSwatch(System.Drawing.Graphics g, System.Drawing.Font font,
			System.Drawing.Pen blackPen, System.Drawing.SolidBrush whiteBrush, System.Drawing.SolidBrush blackBrush,
			System.Drawing.SolidBrush redBrush, System.Drawing.SolidBrush noSatBrush,
			System.Drawing.StringFormat centered, int x, int y)
		{
			// Legend swatches are fixed at 14 px while each step advances by MinCellSize, leaving
			// 4 px before the label.
			const int size = 14;
			int cx = x;

			// 1 empty cell - nothing covers the plane
			System.Drawing.Rectangle emptyRect = new System.Drawing.Rectangle(cx, y, size, size);
			g.FillRectangle(whiteBrush, emptyRect);
			g.DrawRectangle(blackPen, emptyRect);
			cx += MinCellSize;
			// Each label is followed by 20 px before the next swatch; legendWidth in Render
			// reserves room for this spacing.
			cx += DrawLegendLabel(g, font, blackBrush, "not assigned", cx, y) + 20;

			// 2 cell holding a mask id - one mask covers the plane
			System.Drawing.Rectangle idRect = new System.Drawing.Rectangle(cx, y, size, size);
			g.FillRectangle(blackBrush, idRect);
			g.DrawString("N", font, whiteBrush, idRect, centered);
			cx += MinCellSize;
			cx += DrawLegendLabel(g, font, blackBrush, "mask ID", cx, y) + 20;

			// 3 red cell - two or more masks overlap
			System.Drawing.Rectangle overlapRect = new System.Drawing.Rectangle(cx, y, size, size);
			g.FillRectangle(redBrush, overlapRect);
			g.DrawRectangle(blackPen, overlapRect);
			cx += MinCellSize;
			cx += DrawLegendLabel(g, font, blackBrush, "conflict (2+ masks)", cx, y) + 20;

			// 4 orange cell - no satellite on that orbit
			System.Drawing.Rectangle noSatRect = new System.Drawing.Rectangle(cx, y, size, size);
			g.FillRectangle(noSatBrush, noSatRect);
			g.DrawRectangle(blackPen, noSatRect);
			cx += MinCellSize;
			DrawLegendLabel(g, font, blackBrush, "no satellite", cx, y);
		}

		/// <summary>
		/// Draws a legend text vertically centred on a swatch and returns its width.
		/// </summary>
		private static int DrawLegendLabel(System.Drawing.Graphics g, System.Drawing.Font font,
			System.Drawing.Brush brush, string text, int x, int y)
		{
			System.Drawing.SizeF size = g.MeasureString(text, font);
			// The 14 matches the swatch size so the text is centred on it.
			g.DrawString(text, font, brush, x, y + (14 - size.Height) / 2);
			return (int)Math.Ceiling(size.Width);
		}

		/// <summary>
		/// Loads png bytes into a frozen BitmapImage that the <c>Image</c> control can show.
		/// </summary>
		private static BitmapImage LoadBitmap(byte[] bytes)
		{
			BitmapImage bitmap = new BitmapImage();
			using (System.IO.MemoryStream ms = new System.IO.MemoryStream(bytes))
			{
				bitmap.BeginInit();
				bitmap.CacheOption = BitmapCacheOption.OnLoad; // copy the data so the stream can be disposed
				bitmap.StreamSource = ms;
				bitmap.EndInit();
			}
			// Freezing makes the image read-only, so it can be used across threads and bound
			// without change tracking.
			bitmap.Freeze();
			return bitmap;
		}

		/// <summary>
		/// Saves the rendered image as a png file chosen in the file dialog.
		/// </summary>
		private void Save(object parameter)
		{
			if (_pngBytes == null)
			{
				return;
			}

			FileDialogViewModel fileDlg = new FileDialogViewModel
			{
				Extension = ".png",
				Filter = "PNG image (*.png)|*.png",
				FileName = defaultFileName,
				Title = "Save mask map image",
				RestoreDirectory = true,
				Multiselect = false
			};
			fileDlg.SaveCommand.Execute(null);
			// A null file name means the dialog was cancelled.
			if (fileDlg.FileName == null)
			{
				return;
			}

			try
			{
				// Any write failure, such as a locked or read-only file, ends in the message
				// below, not an exception.
				System.IO.File.WriteAllBytes(fileDlg.FileName, _pngBytes);
			}
			catch
			{
				System.Windows.MessageBox.Show("Cannot save file. Check if the file is read-only or opened in another program.",
						"Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
				return;
			}

			System.Windows.MessageBox.Show("Image saved successfully.", "Done");
		}

		private void Close(object parameter)
		{
			main.Close();
		}
	}
}
