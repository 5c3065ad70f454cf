/*
 * Request codes that tag permission requests so their results can be matched.
 */
namespace com.brilavan.utils
{
   public enum PermissionRequestCode
   {
        EXTERNAL_STORAGE = 175,
        CAMERA_ACCESS = 176,
        FINE_AND_COURSE_LOCATION = 177
   }
}
