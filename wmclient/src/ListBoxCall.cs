/*
 * An owner-drawn ListBox that paints rows in two alternating colour pairs and gives the selected
 * row its own pair. Each row's text is taken from the "phone_num" column of a DataTable
 * DataSource. When the selection changes, it invalidates the strip of the previously selected row
 * so that row is repainted in its normal stripe.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace wmclient
{
	public class ListBoxCall: ListBox
	{
		/// <summary>
		/// Starts at 0 and afterwards holds the index selected before the latest change.
		/// </summary>
		protected int _lastSelIndex;
		/// <summary>
		/// Only BackColor1 and BackColor2 get values in InitializeComponent. The fore colours and
		/// BackColorSel stay default(Color) unless a caller sets them.
		/// </summary>
		public Color ForeColor1 {get;set;}
		public Color ForeColor2 {get;set;}
		public Color ForeColorSel {get;set;}
		public Color BackColor1 {get;set;}
		public Color BackColor2 {get;set;} 
		public Color BackColorSel {get;set;}

		public ListBoxCall(): base()    
		{
			InitializeComponent();         
		}

		public void InitializeComponent()    
		{        
			BackColor2 = Color.LightSkyBlue;
			BackColor1 = Color.White;
			DrawMode = DrawMode.OwnerDrawFixed;         

		}       

		protected override void OnSelectedIndexChanged(EventArgs e)    
		{        
			base.OnSelectedIndexChanged(e);          
			invalidateItem(_lastSelIndex);        
			_lastSelIndex = SelectedIndex;
		}       

		/// <summary>
		/// Rows above TopIndex are off screen and skipped. Example: index 7, TopIndex 3 and
		/// ItemHeight 16 give a strip at Y = 64.
		/// </summary>
		protected void invalidateItem(int index)    
		{        
			if( index < TopIndex )            
				return;        
			Rectangle rect = new Rectangle();
			rect.X = 0;        
			rect.Y = ( index - this.TopIndex ) * this.ItemHeight;        
			rect.Width = this.Width;        
			rect.Height = this.ItemHeight;        
			this.Invalidate( rect );    
		}        
		
		protected override void OnDrawItem(DrawItemEventArgs e)    
		{           
			base.OnDrawItem(e);          
			if (e.Index < 0)            
				return;         
			SolidBrush bsh,fsh;         
			// Rows at even indexes use the 1 colours and rows at odd indexes use the 2 colours.
			if (e.Index == this.SelectedIndex)        
			{            
				bsh = new   SolidBrush(BackColorSel);            
				fsh = new   SolidBrush(ForeColorSel);        
			}        
			else        
			{            
				bsh = new   SolidBrush(e.Index % 2 == 0 ? BackColor1 : BackColor2);            
				fsh = new   SolidBrush(e.Index % 2 == 0 ? ForeColor1 : ForeColor2);         
			}        
			e.Graphics.FillRectangle(bsh,e.Bounds);         
			if (this.DataSource == null)        
			{	            
				bsh.Dispose();            
				fsh.Dispose();            
				return;        
			}        
			// Requires a DataTable DataSource whose row at e.Index has a string "phone_num".
			// Another source type makes this cast throw.
			string text = (string)((System.Data.DataTable)this.DataSource ).Rows[e.Index]["phone_num"];        
			e.Graphics.DrawString(text, this.Font ,fsh ,new Point( e.Bounds.Left,e.Bounds.Top ));        
			fsh.Dispose();        
			bsh.Dispose();      
		}    
	}
}
