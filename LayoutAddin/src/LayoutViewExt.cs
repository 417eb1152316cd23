/*
 * Behavior attached to the main MapView. On attach it records itself as Current and creates the
 * LayoutHelper that all layout opening is delegated to.
 */
using Esri.ArcGISRuntime.UI.Controls;
using Extensibility;
using System.Windows.Interactivity;

namespace LayoutAddin
{
  public class LayoutViewExt : Behavior<MapView>
  {
    #region Member

      private LayoutHelper _lh = null;

    #endregion


    #region Public Properties

      public static LayoutViewExt Current { get; private set; }

    #endregion


    #region Attached/Detached overrides

      protected override void OnAttached()
      {
        base.OnAttached();
        Current = this;
        _lh = new LayoutHelper(AssociatedObject);
      }

    #endregion

    #region Public functions

      /// <summary>
      /// Valid only after OnAttached has created _lh.
      /// </summary>
      public void OpenLayout(Layout layout)
      {
        _lh.OpenLayout(layout);
      }

    #endregion

  }
}
