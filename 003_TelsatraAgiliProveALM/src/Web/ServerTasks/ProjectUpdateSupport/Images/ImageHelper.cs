/*
 * Holds an empty internal ImageHelper class with no members.
 */
namespace Telsatra.AgiliProve.ALM.Web.ServerTasks.ProjectUpdateSupport.Images
{

  internal class ImageHelper
  {
  }
}
