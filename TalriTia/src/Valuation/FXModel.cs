/*
 * FX model base with a numeraire of 1 at every time. It maps SpotFX and Libor indices to model
 * index builders, and passes itself and the state rank only to SpotFX.
 */
using System;
using TalriTia.Trades;

namespace TalriTia.Valuation
{
    // Note: only valid for stochastic rate models
    public abstract class FXModel : AssetModel
    {
        public override double Numeraire(double t)
        {
            return 1.0;
        }

        public override ModelIndex SetIndex(Index index, Date fixing, Date valDate, int stateRank = 0)
        {
            string indexType = index.Type;
            ModelIndex builder = null;

            switch (indexType)
            {
                case "SpotFX":
                    builder = new SpotFX(index, fixing, valDate, this, stateRank);
                    break;
                case "Libor":
                    builder = new ForwardLibor(index, fixing, valDate);
                    break;
                default:
                    // Any other index type fails, and the message names both the index type and
                    // the model Type.
                    throw new Exception(indexType + " index not supported in chosen model: " + Type);
            }
            return builder;
        }
    }
}
