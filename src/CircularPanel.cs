/*
 * Panel that clips itself to a small circle with a black outline, so only a red disc with a dark
 * edge shows.
 */
using System.Windows.Forms;
using System.Drawing;

namespace UpgraderPlus
{
	public class CircularPanel : Panel
	{
		public CircularPanel()
		{
			this.BackColor = Color.Red;
			this.Size = new Size(30, 30);
		}
        protected override void OnPaint(PaintEventArgs e)
        {
			var gp = new System.Drawing.Drawing2D.GraphicsPath();
			var r = this.ClientRectangle;
			// For the default 30x30 size, the outline is a 10x10 ellipse at 10,10, and the clip
			// region is 12x12 at 9,9.
			r.Inflate(-10, -10);
			var p = new Pen(System.Drawing.Brushes.Black);
			p.Width = 2.5f;
			e.Graphics.DrawEllipse(p, r);
			r.Inflate(1, 1);
			gp.AddEllipse(r);
			this.Region = new Region(gp);
			p.Dispose();
			gp.Dispose();
            base.OnPaint(e);
        }
    }
}
