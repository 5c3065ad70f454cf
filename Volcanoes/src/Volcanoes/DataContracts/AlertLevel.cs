namespace Volcanoes.DataContracts
{
    /// <summary>
    /// The numbers rise with alert severity; each choice includes every level at or above its own
    /// number.
    /// </summary>
    public enum AlertLevel
    {
        Red = 4,    //alert level 4
        OrangeAndAbove = 3,  //alert level 3
        YellowAndAbove = 2,  //alert level 2
        AllAlerts = 1,  //alert level 1
        NoAlerts = 0,   //alert level 0
    }
}
