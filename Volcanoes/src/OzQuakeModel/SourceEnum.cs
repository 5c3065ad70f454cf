namespace OzQuakeModel
{
    /// <summary>
    /// Identifies an earthquake data source. The numbers are explicit, so they may be stored or
    /// sent; never reorder or reuse them. The trailing notes list each agency's region and short
    /// name.
    /// </summary>
    public enum SourceEnum
    {
        /// <summary>
        /// Zero is the default for an unset value, so it stands for an unknown source.
        /// </summary>
        Unknown = 0, 
        USGS = 1, //"United States of America (USA)", "USGS", "http://earthquake.usgs.gov");
        GFZ = 2, //"Germany", "GFZ", "http://geofon.gfz-potsdam.de");
        EMCS = 3, //"European-Mediterranean Seismological Centre (EMSC)", "EMCS", "http://www.emsc-csem.org");
        /// <summary>
        /// Marked in the trailing note as not available.
        /// </summary>
        GA = 4, //"Australian Earthquake Catalogue", "GA", "http://www.ga.gov.au/earthquakes");  not available
        GeoNet = 5, //"New Zealand", "GeoNet", "http://www.geonet.org.nz");
        NRC = 6, //"CANADA", "NRC", "https://www.earthquakescanada.nrcan.gc.ca/index-en.php");
        BGS = 7, //"British Isles from the British Geological Survey. Regional monitoring website", "BGS", "http://www.earthquakes.bgs.ac.uk");
        SSN = 8, //Mexico National Seismological Service "MEXICO", "SSN"  "http://www2.ssn.unam.mx:8080/jsp/localizacion-de-sismos.jsp
        /// <summary>
        /// Its short name in the note is CI, not the enum name.
        /// </summary>
        CEDC = 9, //"CALIFORNIA", "CI", "http://www.data.scec.org/ftp/catalogs/"),
        CSN = 10, //"Chile", "CSN", "http://www.sismologia.cl/");
        ICGC = 11, //"SPAIN", "ICGC", http://www.icgc.cat/
        IGEPN = 12, //"ECUADOR", "IGEPN", "http://www.igepn.edu.ec/");
        IGN = 13, ////"Greece", "IGN", "http://www.gein.noa.gr/en/");
        IMO = 14, //"ICELAND", "IMO", "http://hraun.vedur.is/ja/");
        INETER = 15, //"NICARAGUA", "INETER", "http://www.ineter.gob.ni/");
        INGV = 16, //"Italy", "INGV, ""http://cnt.rm.ingv.it/");
        SED = 17, //"SWITZERLAND", "SED", http://seismo.ethz.ch/events/recent_catalogue/");
        UOA = 18, //"Greece (Univ. Of Athens)", "UOA", ""),
        IRIS = 19, //"Global", "IRIS", "http://www.iris.edu"),
        INPRES = 20, //"Argentina", "INPRES", "http://www2.inpres.gov.ar/"),
        AEC = 21// "India", "AEC", "http://aec.iitr.ernet.in/quick_search_toolbox.php", true),
    }
}
