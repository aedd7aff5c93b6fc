/*
 * Base for FX models coupled to a domestic and a foreign rate model. Set fetches both rate models
 * by ID, and SetMarketData forwards market data to them, so Set must run first. Calibrate decides
 * through NeedsCalibration, which calibrates both rate models, checks their calibration indices
 * and also checks the FX surface. It then leaves the FX fit to the subclass's CalibrateFX. Spot FX
 * and Libor indices are built here, with each Libor routed to the rate model of its currency.
 */
using System;
using static System.Math;
using TalriTia.Maths.BrownianPaths;
using TalriTia.Market;
using TalriTia.Trades;

namespace TalriTia.Valuation
{
    public abstract class HybridFXIRModel : AssetModel
    {
        public string DiscretizationScheme { get; set; }
        public bool FirstStepByDistribution { get; set; }
        public string DomesticModelID { get; set; }
        public string DomesticCurrency { get; set; }
        public string ForeignModelID { get; set; }
        public string ForeignCurrency { get; set; }
        protected Model domesticModel;
        protected Model foreignModel;
        protected MultipleBrownianPath bm;
        /// <summary>
        /// Last seen calibration indices of the two rate models; -1 before any index has been
        /// recorded.
        /// </summary>
        protected int domIdx = -1;
        protected int forIdx = -1;

        //Abstract
        protected abstract void CalibrateFX(Date date);

        public override void Set(DataBase db, bool unique)
        {
            base.Set(db, unique);
            domesticModel = ModelFactory.Get(DomesticModelID, db, unique);
            foreignModel = ModelFactory.Get(ForeignModelID, db, unique);
        }

        public override void SetMarketData(Date date, DataBase db)
        {
            base.SetMarketData(date, db);
            domesticModel.SetMarketData(date, db);
            foreignModel.SetMarketData(date, db);
        }

        protected override bool NeedsCalibration(Date date)
        {
            // Evaluated before the ||, so both rate models are calibrated even when the surface
            // alone already requires recalibration.
            bool ratesRecalibrated = RatesRecalibrated(date);
            return SurfaceRecalibrated(date) || ratesRecalibrated;
        }

        protected bool SurfaceRecalibrated(Date date)
        {
            return base.NeedsCalibration(date);
        }

        protected bool RatesRecalibrated(Date date)
        {
            // Each rate model is calibrated first; its index is then compared with the stored one
            // and stored for the next call.
            domesticModel.Calibrate(date);
            bool domesticRecalibrated = domesticModel.IsRecalibrated(domIdx);
            domIdx = domesticModel.CalibrationIdx();

            foreignModel.Calibrate(date);
            bool foreignRecalibrated = foreignModel.IsRecalibrated(forIdx);
            forIdx = foreignModel.CalibrationIdx();
            return domesticRecalibrated || foreignRecalibrated;
        }

        public override void Calibrate(Date date)
        {
            if (CalibrateModel && NeedsCalibration(date))
            {
                this.CalibrateFX(date);

                calibrationIdx++;
            }
        }

        /// <summary>
        /// Returns null when the converter has no spot index; direct is always true.
        /// </summary>
        public override ModelIndex FXIndex(FXConverter converter, Date fixing, Date valDate, out bool direct)
        {
            SpotFXIndex index = converter.Index();
            direct = true;

            if (index == null)
            {
                return null;
            }
            else
            {
                return new SpotFX(index, fixing, valDate, this, 0);
            }
        }

        public override ModelIndex[] FXIndex(FXConverter converter, Date[] fixings, Date valDate, out bool direct)
        {
            SpotFXIndex index = converter.Index();
            direct = true;
            int size = fixings.Length;
            ModelIndex[] result = new ModelIndex[size];

            // Without a spot index every entry stays null.
            if (index != null)
            {
                for (int ii = 0; ii < size; ii++)
                    result[ii] = new SpotFX(index, fixings[ii], valDate, this, 0);
            }

            return result;
        }

        public override double Numeraire(double t)
        {
            // Prices are taken in the domestic model's numeraire.
            return domesticModel.Numeraire(t);
        }

        public override double[][][] SetExplanatoryVariables(int nCalls, int nLSMC)
        {
            // One block per call date, each with nLSMC rows sized to the factor count.
            return new double[nCalls][][].Set(new double[nLSMC][].SetSize(NumberFactors()));
        }

        public override ModelIndex SetIndex(Trades.Index index, Date fixing, Date valDate, int stateRank = 0)
        {
            string type = index.Type;
            ModelIndex result = null;
            if (type == "SpotFX")
            {
                // Spot FX uses state rank 0, domestic Libor rank 1 and foreign Libor rank 2; Libor
                // in any other currency throws.
                result = new SpotFX(index, fixing, valDate, this, 0);
            }
            else if (type == "Libor")
            {
                string currency = ((LiborIndex)index).Quote().Currency;
                if (currency == DomesticCurrency)
                    result = domesticModel.SetIndex(index, fixing, valDate, 1);
                else if (currency == ForeignCurrency)
                    result = foreignModel.SetIndex(index, fixing, valDate, 2);
                else
                    throw new Exception("Libor currency not modelled");
            }
            else
                throw new Exception(type + " index not supported in chosen model: " + Type);

            return result;
        }
    }
}
