/*
 * Sets up a one-factor CIR short-rate model. Set builds the volatility from fixed Parameters.
 * Calibrate instead builds it by calibrating to the swaption cube, but only for a date that needs
 * it. In both paths SetDiscretizer wraps the volatility in a CIR1FProcess, which becomes the
 * model's process. Index and swaption objects read the volatility back through Volatility(), so
 * Set, and Calibrate when calibration is on, must run before SetIndex or SetSwaption.
 */
using TalriTia.Market;
using TalriTia.Trades;
using TalriTia.Processes;
using System;

namespace TalriTia.Valuation {
    public class CIR : ShortRate1FModel {
        //data members
        CIRVolatility modelVol;
        CIRCalibration calibrator;

        public CIRCalibrationConfiguration Calibrator { get; set; }
        public string DiscretizationMethod { get; set; }
        public CIRParameters Parameters { get; set; }

        //methods
        public override void Set (DataBase db, bool unique) {
            base.Set(db, unique);
            // With calibration on, modelVol stays unset here and is filled only by Calibrate.
            if (!CalibrateModel) {
                modelVol = new CIRVolatility(Parameters);
                SetDiscretizer(modelVol);
            }
        }

        public override void Calibrate (Date date) {
            if (CalibrateModel && NeedsCalibration(date)) {
                calibrator = new CIRCalibration(swaptionCube, Calibrator);
                modelVol = calibrator.Calibrate(date, calculateAll);
                SetDiscretizer(modelVol);
                calibrationIdx++;
            }
        }

        public CIRCalibrationReport CalibrationReport () {
            return calibrator.Report();
        }

        public override ModelIndex SetIndex (
            Index index, Date fixing, Date valDate, int stateRank = 0) {

            switch (index.Type) {
            case "Libor":
                return new CIRLibor(index, fixing, valDate, this, stateRank);
            case "CMSSpread":
                return new CIRCMSSpread(index, fixing, valDate, this, stateRank);
            default:
                throw new Exception(index.Type + " index not supported in chosen model: " + Type);
            }
        }

        public override ModelPayoff SetSwaption (
            BermudanSwaption swaption, Date optionDate, Date valDate) {
            return new CIRSwaption(swaption, optionDate, valDate, this);
        }

        private void SetDiscretizer (CIRVolatility modelVol) {
            // Both fields are set so that the CIR-typed process and the generic process refer to
            // the same object.
            thisProcess = new CIR1FProcess(DiscretizationMethod, modelVol);
            process = thisProcess;
        }

        public CIRVolatility Volatility () {
            return modelVol;
        }
    }
}
