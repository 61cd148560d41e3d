/*
 * Draws menu strips, drop-down menus, split buttons and status strips in a native system look,
 * with two paths chosen by Application.RenderWithVisualStyles: theme parts via
 * VisualStyleRenderer, or classic system colors and ControlPaint borders. Initialize and
 * InitializeItem set fonts, padding and margins at once and again on every SystemColorsChanged, so
 * a style switch re-lays out the strip. The OnRender overrides then paint each piece. Many of them
 * first check whether the theme defines a given "Menu" element and fall back to hand drawing when
 * it does not. The shared fields back and dark supply the drop-down background and gutter line
 * colors.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms.VisualStyles;

namespace SWRS_BGM
{
	public sealed class NativeToolStripRenderer : ToolStripSystemRenderer
	{
		/// <summary>
		/// Light gray pen for the vertical gutter lines beside themed drop-down items and for
		/// separator lines when the theme lacks a separator part.
		/// </summary>
		private Pen dark = new Pen(Color.FromArgb(224, 224, 224));
		/// <summary>
		/// Drop-down fill color: a fixed light gray when the visual style's display name contains
		/// "Aero", else SystemColors.Menu. It is read once at construction, so a later theme change
		/// does not update it.
		/// </summary>
		private Color back = VisualStyleInformation.DisplayName.Contains("Aero") ? Color.FromArgb(241, 241, 241) : SystemColors.Menu;
		/// <summary>
		/// Only MenuStrip and StatusStrip get padding here; other strip types keep theirs. With
		/// visual styles, Font is set to null so the strip uses its ambient font, while classic
		/// mode forces SystemFonts.DefaultFont.
		/// </summary>
		protected override void Initialize(ToolStrip toolStrip)
		{
			base.Initialize(toolStrip);
			EventHandler eventHandler = delegate (object sender, EventArgs e)
			{
				if (Application.RenderWithVisualStyles)
				{
					toolStrip.Font = null;
					if (toolStrip is MenuStrip)
					{
						toolStrip.Padding = Padding.Empty;
					}
					else if (toolStrip is StatusStrip)
					{
						toolStrip.Padding = new Padding(1, 0, 14, 0);
					}
				}
				else
				{
					toolStrip.Font = SystemFonts.DefaultFont;
					if (toolStrip is MenuStrip)
					{
						toolStrip.Padding = new Padding(0, 0, 0, 3);
					}
					else if (toolStrip is StatusStrip)
					{
						toolStrip.Padding = new Padding(0, 1, 14, 0);
					}
				}
			};
			toolStrip.SystemColorsChanged += eventHandler;
			// Runs the handler once right away; it ignores sender and args, so nulls are fine.
			eventHandler(null, null);
		}

		/// <summary>
		/// Same pattern per item: subscribes to the owner's SystemColorsChanged and runs at once,
		/// so item.Owner must already be set when this is called.
		/// </summary>
		protected override void InitializeItem(ToolStripItem item)
		{
			base.InitializeItem(item);
			EventHandler eventHandler = delegate (object sender, EventArgs e)
			{
				// Classic mode uses DefaultFont. Themed mode uses Segoe UI at DialogFont's size
				// when that family is installed, or else DialogFont itself. A new Font is created
				// on each run.
				item.Font = ((!Application.RenderWithVisualStyles) ? SystemFonts.DefaultFont : (FontFamily.Families.Any((FontFamily family) => family.Name == "Segoe UI") ? new Font("Segoe UI", SystemFonts.DialogFont.Size) : SystemFonts.DialogFont));
				if (Application.RenderWithVisualStyles)
				{
					if (item is ToolStripStatusLabel)
					{
						ToolStripStatusLabel toolStripStatusLabel = (ToolStripStatusLabel)item;
						toolStripStatusLabel.BorderSides = ToolStripStatusLabelBorderSides.None;
						toolStripStatusLabel.Margin = new Padding(0, 1, 0, 2);
					}
					else if (item is ToolStripProgressBar)
					{
						item.Margin = new Padding(1, 2, 1, 3);
					}
					else if (item is ToolStripMenuItem && item.Owner is ToolStripDropDownMenu)
					{
						// When the theme defines Menu part 14 (state 2 if selected, else 1), the
						// item gets no margin and 1 px vertical padding. Otherwise the top margin
						// depends on whether the owner has any available items.
						if (VisualStyleRenderer.IsElementDefined(VisualStyleElement.CreateElement("Menu", 14, item.Selected ? 2 : 1)))
						{
							item.Margin = Padding.Empty;
							item.Padding = new Padding(0, 1, 0, 1);
						}
						else
						{
							var availableItems = item.Owner.Items.Cast<ToolStripItem>().Where((ToolStripItem entry) => entry.Available);
							item.Margin = new Padding(0, availableItems.Any() ? 0 : 1, 0, 0);
							item.Padding = Padding.Empty;
						}
					}
				}
				else
				{
					if (item is ToolStripStatusLabel)
					{
						ToolStripStatusLabel toolStripStatusLabel = (ToolStripStatusLabel)item;
						// Classic status labels get a sunken outer border on all four sides.
						toolStripStatusLabel.BorderStyle = Border3DStyle.SunkenOuter;
						toolStripStatusLabel.BorderSides = ToolStripStatusLabelBorderSides.All;
						toolStripStatusLabel.Margin = new Padding(0, 1, 0, -1);
					}
					else if (item is ToolStripButton && item.Owner is StatusStrip)
					{
						item.Margin = new Padding(0, 1, 0, 0);
					}
					else if (item is ToolStripProgressBar)
					{
						item.Margin = new Padding(0, 0, 1, 0);
					}
					else if (item is ToolStripMenuItem && item.Owner is ToolStripDropDownMenu)
					{
						// The classic drop-down item layout uses the same available-items rule as
						// the unthemed branch above.
						var availableItems = item.Owner.Items.Cast<ToolStripItem>().Where((ToolStripItem entry) => entry.Available);
						item.Margin = new Padding(0, availableItems.Any() ? 0 : 1, 0, 0);
						item.Padding = new Padding(0, 0, 0, 0);
					}
				}
			};
			item.Owner.SystemColorsChanged += eventHandler;
			eventHandler(null, null);
		}

		/// <summary>
		/// Only drop-down menus get a border: a 1 px ControlDark rectangle sized to the client area
		/// minus one pixel so its right and bottom edges stay visible. Classic mode uses the base
		/// border. Other strips get no border because the base is not called.
		/// </summary>
		protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
		{
			if (e.ToolStrip is ToolStripDropDownMenu)
			{
				if (Application.RenderWithVisualStyles)
				{
					ToolStripDropDownMenu toolStripDropDownMenu = (ToolStripDropDownMenu)e.ToolStrip;
					e.Graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, toolStripDropDownMenu.ClientSize.Width - 1, toolStripDropDownMenu.ClientSize.Height - 1);
				}
				else
				{
					base.OnRenderToolStripBorder(e);
				}
			}
		}

		protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
		{
			base.OnRenderToolStripBackground(e);
			// The classic etched line lies along the MenuStrip's bottom edge, where Initialize
			// leaves 3 px of bottom padding.
			if (!Application.RenderWithVisualStyles && e.ToolStrip is MenuStrip)
			{
				ControlPaint.DrawBorder3D(e.Graphics, e.ToolStrip.ClientRectangle, Border3DStyle.Etched, Border3DSide.Bottom);
			}
		}

		protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
		{
			ToolStripItem item = e.Item;
			if (item is ToolStripMenuItem)
			{
				// themedMenu means visual styles are on and Menu part 8 state 1 exists. The same
				// test recurs in image, arrow, separator and background rendering.
				bool themedMenu = Application.RenderWithVisualStyles && VisualStyleRenderer.IsElementDefined(VisualStyleElement.CreateElement("Menu", 8, 1));
				// In an unthemed drop-down the text moves 8 px left and widens by 8 px, so its
				// right edge stays put.
				int textShift = (item.IsOnDropDown && !themedMenu) ? 8 : 0;
				int height = item.IsOnDropDown ? e.TextRectangle.Height : item.Font.Height;
				// The text is centered vertically. For example, a drop-down item of height 22 with
				// a 15 px text rectangle gives a top of 11 - 7 - 1 = 3. Top-level items center on
				// the font height instead.
				e.TextRectangle = new Rectangle(e.TextRectangle.Left - textShift, item.Height / 2 - height / 2 - (item.IsOnDropDown ? 1 : 0), e.TextRectangle.Width + textShift, height);
				// Classic drop-downs draw disabled text embossed and return, skipping the base
				// text call. Enabled, unselected text is forced to MenuText.
				if (!Application.RenderWithVisualStyles && item.IsOnDropDown)
				{
					if (!item.Enabled)
					{
						ControlPaint.DrawStringDisabled(e.Graphics, e.Text, e.TextFont, SystemColors.Control, e.TextRectangle, e.TextFormat);
						return;
					}
					if (!item.Selected)
					{
						e.TextColor = SystemColors.MenuText;
					}
				}
				if (Application.RenderWithVisualStyles)
				{
					// Without the themed element, colors follow the classic highlight scheme:
					// GrayText when disabled, MenuText when not selected (and, on a top-level
					// item, not pressed), HighlightText otherwise. With it, only enabled or
					// disabled matters.
					if (!themedMenu)
					{
						if (!item.Enabled)
						{
							e.TextColor = SystemColors.GrayText;
						}
						else if (!item.Selected && (item.IsOnDropDown || !item.Pressed))
						{
							e.TextColor = SystemColors.MenuText;
						}
						else
						{
							e.TextColor = SystemColors.HighlightText;
						}
					}
					else
					{
						e.TextColor = (item.Enabled ? SystemColors.MenuText : SystemColors.GrayText);
					}
				}
			}
			base.OnRenderItemText(e);
		}

		protected override void OnRenderItemImage(ToolStripItemImageRenderEventArgs e)
		{
			// Drop-down menu item images are drawn at a fixed 16x16, shifted 1 px right, and
			// greyed by ControlPaint when disabled. In an unthemed menu a checked item's image is
			// not drawn here. Images outside drop-downs go to the base.
			if (e.ToolStrip.IsDropDown && e.Item is ToolStripMenuItem)
			{
				bool themedMenu = Application.RenderWithVisualStyles && VisualStyleRenderer.IsElementDefined(VisualStyleElement.CreateElement("Menu", 8, 1));
                if ((Application.RenderWithVisualStyles && themedMenu) || !((ToolStripMenuItem)e.Item).Checked)
                {
                    if (e.Item.Enabled)
                    {
                        e.Graphics.DrawImage(e.Image, new Rectangle(e.ImageRectangle.Location + new Size(1, 0), new Size(16, 16)));
                        return;
                    }

                    ControlPaint.DrawImageDisabled(e.Graphics, e.Image, e.ImageRectangle.Location.X + 1, e.ImageRectangle.Location.Y, Color.Transparent);
                    return;
                }
			}
			else
			{
				base.OnRenderItemImage(e);
			}
		}

		protected override void OnRenderImageMargin(ToolStripRenderEventArgs e)
		{
			base.OnRenderImageMargin(e);
			// Graphics.Clear repaints the whole clip region with back, covering whatever the base
			// drew.
			e.Graphics.Clear(back);
		}

		protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
		{
			ToolStripItem item = e.Item;
			bool themedMenu = Application.RenderWithVisualStyles && VisualStyleRenderer.IsElementDefined(VisualStyleElement.CreateElement("Menu", 8, 1));
			// Themed drop-down buttons get a dark downward triangle centered in the arrow
			// rectangle, with corners at (-3,0), (4,0) and (0,4) from the center, and the base
			// arrow is skipped. Unthemed drop-down buttons fall through to the base.
			if (Application.RenderWithVisualStyles && item is ToolStripDropDownButton)
			{
				if (themedMenu)
				{
					var graphics = e.Graphics;
					var center = e.ArrowRectangle.Location + new Size(e.ArrowRectangle.Width / 2, e.ArrowRectangle.Height / 2 - 1);
					using (var brush = new SolidBrush(Color.FromArgb(40, 40, 40)))
						graphics.FillPolygon(brush, new Point[] { center + new Size(-3, 0), center + new Size(4, 0), center + new Size(0, 4) });
					return;
				}
			}
			else if (item is ToolStripMenuItem)
			{
				// Menu item arrows shift 4 px right when unthemed and are centered on the item
				// height less 1 px. A selected enabled item in an unthemed menu gets
				// HighlightText, and other enabled cases mostly get MenuText. Disabled items keep
				// the color they arrived with.
				var arrowShift = themedMenu ? 0 : 4;
				e.ArrowRectangle = new Rectangle(e.ArrowRectangle.Left + arrowShift, item.Height / 2 - e.ArrowRectangle.Height / 2 - 1, e.ArrowRectangle.Width, e.ArrowRectangle.Height);
				if (item.Enabled && item.Selected && !themedMenu)
				{
					e.ArrowColor = SystemColors.HighlightText;
				}
				else if (item.Enabled)
				{
					if (Application.RenderWithVisualStyles || item.Owner is MenuStrip || !item.Selected)
					{
						e.ArrowColor = SystemColors.MenuText;
					}
				}
			}
			base.OnRenderArrow(e);
		}

		protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
		{
			Graphics graphics = e.Graphics;
			ToolStripItem item = e.Item;
			// The midline of the item: a 9 px separator gives y = 3, with the light line at 4.
			int y = item.Height / 2 - 1;
			if (item.IsOnDropDown)
			{
				// Drop-down separators clear to back first. The themed path continues the gutter
				// at x 27/28, then draws the theme separator part from x 29, vertically centered
				// on its true height. If that part is missing, it draws two 1 px lines instead.
				graphics.Clear(back);
				if (Application.RenderWithVisualStyles && VisualStyleRenderer.IsElementDefined(VisualStyleElement.CreateElement("Menu", 8, 1)))
				{
					graphics.DrawLine(dark, 27, 0, 27, item.Height);
					graphics.DrawLine(SystemPens.ControlLightLight, 28, 0, 28, item.Height);
					VisualStyleElement visualStyleElement = VisualStyleElement.CreateElement("Menu", 15, 1);
					if (VisualStyleRenderer.IsElementDefined(visualStyleElement))
					{
						VisualStyleRenderer visualStyleRenderer = new VisualStyleRenderer(visualStyleElement);
						var height = visualStyleRenderer.GetPartSize(graphics, ThemeSizeType.True).Height;
						var y2 = item.Height / 2 - height / 2 - 1;
						visualStyleRenderer.DrawBackground(graphics, new Rectangle(29, y2, item.Width - 30, height));
						return;
					}
					graphics.DrawLine(dark, 29, y, item.Width - 2, y);
					graphics.DrawLine(SystemPens.ControlLightLight, 29, y + 1, item.Width - 2, y + 1);
				}
				else
				{
					// The classic drop-down separator is a ControlDark line over a
					// ControlLightLight line spanning from x 1 to width - 2.
					graphics.DrawLine(SystemPens.ControlDark, 1, y, item.Width - 2, y);
					graphics.DrawLine(SystemPens.ControlLightLight, 1, y + 1, item.Width - 2, y + 1);
				}
			}
			else
			{
				base.OnRenderSeparator(e);
			}
		}

		protected override void OnRenderSplitButtonBackground(ToolStripItemRenderEventArgs e)
		{
			Graphics g = e.Graphics;
			ToolStripSplitButton item = (ToolStripSplitButton)e.Item;
			// The button half is pressed when its own button is pressed, hot when selected or when
			// the drop-down half is pressed, and normal otherwise. The drop-down half is pressed
			// when either half is pressed and hot when selected.
			var element = item.ButtonPressed ? VisualStyleElement.ToolBar.SplitButton.Pressed : (item.Selected || item.DropDownButtonPressed ? VisualStyleElement.ToolBar.SplitButton.Hot : VisualStyleElement.ToolBar.SplitButton.Normal);
			var dropDownElement = (item.ButtonPressed || item.DropDownButtonPressed) ? VisualStyleElement.ToolBar.SplitButtonDropDown.Pressed : (item.Selected ? VisualStyleElement.ToolBar.SplitButtonDropDown.Hot : VisualStyleElement.ToolBar.SplitButtonDropDown.Normal);
			if (Application.RenderWithVisualStyles && VisualStyleRenderer.IsElementDefined(element))
			{
				VisualStyleRenderer visualStyleRenderer = new VisualStyleRenderer(element);
				visualStyleRenderer.DrawBackground(g, new Rectangle(item.ButtonBounds.Location, item.ButtonBounds.Size));
				visualStyleRenderer.SetParameters(dropDownElement);
				// The drop-down part is widened 1 px to the left so the two theme parts overlap at
				// their seam.
				visualStyleRenderer.DrawBackground(g, new Rectangle(item.DropDownButtonBounds.Location - new Size(1, 0), item.DropDownButtonBounds.Size + new Size(1, 0)));
			}
			else if (item.Pressed || item.Selected)
			{
				// In classic mode each half gets a raised or sunken 3D border, with the button
				// half widened by 1 px. A down arrow is built from three centered lines: 5 px
				// wide, then 3 px, then a 2 px stem.
				ControlPaint.DrawBorder3D(g, new Rectangle(item.ButtonBounds.Location, item.ButtonBounds.Size + new Size(1, 0)), item.ButtonPressed ? Border3DStyle.SunkenOuter : Border3DStyle.RaisedInner);
				ControlPaint.DrawBorder3D(g, item.DropDownButtonBounds, (item.ButtonPressed || item.DropDownButtonPressed) ? Border3DStyle.SunkenOuter : Border3DStyle.RaisedInner);
				using (Pen pen = new Pen(SystemColors.WindowText))
				{
					var loc = item.DropDownButtonBounds.Location + new Size(item.DropDownButtonBounds.Width / 2, item.DropDownButtonBounds.Height / 2 - 1);
					g.DrawLine(pen, loc + new Size(-2, 0), loc + new Size(2, 0));
					g.DrawLine(pen, loc + new Size(-1, 1), loc + new Size(1, 1));
					g.DrawLine(pen, loc + new Size(0, 1), loc + new Size(0, 2));
				}
			}
			else
			{
				// A classic split button that is neither pressed nor selected uses the base
				// background.
				base.OnRenderSplitButtonBackground(e);
			}
		}

		protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
		{
			Graphics g = e.Graphics;
			ToolStripMenuItem toolStripMenuItem = e.Item as ToolStripMenuItem;
			var items = e.ToolStrip.Items.Cast<ToolStripItem>();
			if (e.ToolStrip is MenuStrip)
			{
				// Top-level state is 3 when pressed, 2 when selected and 1 otherwise. Padding and
				// margin are reset on every paint. The strip's back color then fills the item less
				// its bottom padding, before the theme part or classic border is drawn over it.
				var visualStyleElement = VisualStyleElement.CreateElement("Menu", 8, toolStripMenuItem.Pressed ? 3 : (toolStripMenuItem.Selected ? 2 : 1));
				toolStripMenuItem.Padding = new Padding(2, 0, 2, Application.RenderWithVisualStyles ? 1 : 0);
				toolStripMenuItem.Margin = new Padding(0, 0, 0, Application.RenderWithVisualStyles ? 0 : 3);
				toolStripMenuItem.ForeColor = SystemColors.MenuText;
				var visualStyleRenderBounds = new Rectangle(new Point(0, 0), toolStripMenuItem.Size - new Size(0, toolStripMenuItem.Padding.Bottom));
				using (var brush = new SolidBrush(e.ToolStrip.BackColor))
					g.FillRectangle(brush, visualStyleRenderBounds);
				if (Application.RenderWithVisualStyles && VisualStyleRenderer.IsElementDefined(visualStyleElement))
				{
					var visualStyleRenderer = new VisualStyleRenderer(visualStyleElement);
					visualStyleRenderer.DrawBackground(g, visualStyleRenderBounds);
					return;
				}
				// Without the theme element, a selected or pressed item is cleared to
				// MenuHighlight under visual styles, or gets a raised or sunken border in classic
				// mode. An idle item keeps only the fill.
				if (toolStripMenuItem.Selected || toolStripMenuItem.Pressed)
				{
					if (Application.RenderWithVisualStyles)
					{
						g.Clear(SystemColors.MenuHighlight);
						return;
					}
					ControlPaint.DrawBorder3D(g, visualStyleRenderBounds, toolStripMenuItem.Pressed ? Border3DStyle.SunkenOuter : Border3DStyle.RaisedInner, Border3DSide.All);
				}
			}
            else if (e.ToolStrip is ToolStripDropDownMenu)
            {
                // Enabled items use states 1 and 2, disabled items use 3 and 4, and the higher
                // state of each pair is used when selected. The items list is only needed in this
                // branch.
                var visualStyleElement = VisualStyleElement.CreateElement("Menu", 14, toolStripMenuItem.Enabled ? (toolStripMenuItem.Selected ? 2 : 1) : (toolStripMenuItem.Selected ? 4 : 3));
                var availableItems = items.Where((ToolStripItem entry) => entry.Available);
                // The first available item gets a 1 px top margin and the last a 1 px bottom
                // margin.
                toolStripMenuItem.Margin = new Padding(0, availableItems.First() == toolStripMenuItem ? 1 : 0, 0, availableItems.Last() == toolStripMenuItem ? 1 : 0);
                // Clear to back, then in themed mode draw the gutter lines at x 29/30 and the
                // theme part inset 3 px on the left and 2 px on the right.
                g.Clear(back);
                if (Application.RenderWithVisualStyles && VisualStyleRenderer.IsElementDefined(visualStyleElement))
                {
                    var vsr = new VisualStyleRenderer(visualStyleElement);
                    var bounds = new Rectangle(new Point(3, 0), toolStripMenuItem.Size - new Size(5, 0));
                    g.DrawLine(dark, 29, 0, 29, toolStripMenuItem.Height);
                    g.DrawLine(SystemPens.ControlLightLight, 30, 0, 30, toolStripMenuItem.Height);
                    vsr.DrawBackground(g, bounds);
                    return;
                }
                toolStripMenuItem.Padding = new Padding(0, 0, 0, 0);
                // Classic selection fills the item with Highlight, then repaints 2 px strips at x
                // 1 and at width - 2 with back, which narrows the highlight band.
                if (toolStripMenuItem.Selected)
                {
                    using (SolidBrush solidBrush = new SolidBrush(back))
                    {
                        g.Clear(SystemColors.Highlight);
                        g.FillRectangle(solidBrush, 1, 0, 2, toolStripMenuItem.Height);
                        g.FillRectangle(solidBrush, toolStripMenuItem.Width - 2, 0, 2, toolStripMenuItem.Height);
                    }
                }
            }
			else
			{
				base.OnRenderMenuItemBackground(e);
			}
		}

		protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e)
		{
			Graphics graphics = e.Graphics;
			ToolStripMenuItem toolStripMenuItem = e.Item as ToolStripMenuItem;
			if (Application.RenderWithVisualStyles && e.ToolStrip is ToolStripDropDownMenu && toolStripMenuItem != null)
			{
				// The check background state is 1 when disabled, 3 when enabled with an image, and
				// 2 otherwise, drawn in a 22x22 box at x 3. Only image-less checked items get the
				// glyph part on top. A Tag of "RadioCheck" picks states 3/4 instead of 1/2.
				var element = VisualStyleElement.CreateElement("Menu", 12, toolStripMenuItem.Enabled ? (toolStripMenuItem.Image != null ? 3 : 2) : 1);
				if (VisualStyleRenderer.IsElementDefined(element))
				{
					var visualStyleRenderer = new VisualStyleRenderer(element);
					var rectangle = new Rectangle(3, 0, 22, 22);
					visualStyleRenderer.DrawBackground(graphics, rectangle);
					if (toolStripMenuItem.Image == null && toolStripMenuItem.Checked)
					{
						visualStyleRenderer.SetParameters("Menu", 11, toolStripMenuItem.Enabled ? ((string)toolStripMenuItem.Tag == "RadioCheck" ? 3 : 1) : ((string)toolStripMenuItem.Tag == "RadioCheck" ? 4 : 2));
						visualStyleRenderer.DrawBackground(graphics, rectangle);
					}
					return;
				}
			}
			// This fallback covers classic mode and missing theme parts. It draws a 16x16 bullet
			// ("RadioCheck") or checkmark offset 3 px right, as HighlightText on Highlight when
			// selected, ForeColor on Menu otherwise, and GrayText when disabled.
			ControlPaint.DrawMenuGlyph(graphics, new Rectangle(e.ImageRectangle.Location + new Size(3, 0), new Size(16, 16)), ((string)toolStripMenuItem.Tag == "RadioCheck") ? MenuGlyph.Bullet : MenuGlyph.Checkmark, toolStripMenuItem.Enabled ? (toolStripMenuItem.Selected ? SystemColors.HighlightText : toolStripMenuItem.ForeColor) : SystemColors.GrayText, toolStripMenuItem.Selected ? SystemColors.Highlight : SystemColors.Menu);
		}

		/// <summary>
		/// Each call returns a new renderer with its own pen and background color.
		/// </summary>
		public static NativeToolStripRenderer GetRenderer()
		{
			return new NativeToolStripRenderer();
		}
	}
}
