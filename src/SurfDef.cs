namespace LightningNexGen
{
    /// <summary>
    /// The elevation and station of a ground or existing utility feature
    /// </summary>
    public class SurfDef
    {
        /// <summary>
        /// Stays -1 unless a non-negative ID is passed to the constructor or assigned later.
        /// </summary>
        public int SDID { get; set; } = -1;

        public SurfDef() { }
        /// <summary>
        /// Create a new surface definition object.
        /// </summary>
        /// <param name="sta">Station</param>
        /// <param name="ele">Elevation</param>
        /// <param name="FTID_">The feature ID this definition  is subordinate to.</param>
        /// <param name="SDID_">The surface definition ID.</param>
        /// <param name="DOC_">Depth of cover for the surface definition.</param>
        /// <param name="EQSta_">Equation station for the station of the surface definition.</param>
        public SurfDef(double sta, double ele, int FTID_ = -1, int SDID_ = -1, double DOC_ = -1.0, double EQSta_ = -1.0)
        {
            Station = sta;
            Elevation = ele;
            // Each optional argument is applied only when greater than -1. An omitted FTID
            // therefore leaves 0 rather than -1, an omitted DOC or EQStation leaves 0.0, and a DOC
            // of exactly -1.0 is dropped while -0.5 is kept.
            if (FTID_ > -1)
            {
                FTID = FTID_;
            }
            if (SDID_ > -1)
            {
                SDID = SDID_;
            }
            if (DOC_ > -1.0)
            {
                DOC = DOC_;
            }
            if (EQSta_ > -1.0)
            {
                EQStation = EQSta_;
            }
        }

        public int FTID { get; set; }

        public double Station { get; set; }
        public double EQStation { get; set; }
        public double Elevation { get; set; }
        public double DOC { get; set; }
    }
}
