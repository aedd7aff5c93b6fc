/*
 * Builds a bond quote panel that collapses all three layouts, shows those matching the quote's
 * runtime type and binds the quote as data context.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TalriTia.Market.Quotes;

namespace WinApp.Views
{
	public partial class CouponBond : UserControl
	{
		public					CouponBond(BondQuote q)
		{
			this.InitializeComponent();

			Visibility hidden = Visibility.Collapsed;
			this.couponBondPriceLayout.Visibility = hidden;
			this.zeroCouponBondPriceLayout.Visibility = hidden;
			this.zeroCouponBondYieldLayout.Visibility = hidden;

			if (q is CouponBondPrice)
			{
				this.couponBondPriceLayout.Visibility = Visibility.Visible;
			}
			else if (q is ZeroCouponBondPrice)
			{
				this.zeroCouponBondPriceLayout.Visibility = Visibility.Visible;
				// The yield check is nested in the zero-coupon branch, so the yield layout shows
				// only alongside the zero-coupon price layout. A null quote fails both checks and
				// then fails on q.Type.
				if (q is ZeroCouponBondYield)
				{
					this.zeroCouponBondYieldLayout.Visibility = Visibility.Visible;
				}
			}
			else
			{
				throw new Exception("Invalid quote type in bond layout: " + q.Type);
			}

			this.DataContext = q;
		}
	}
}
