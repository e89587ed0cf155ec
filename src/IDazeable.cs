using System.Collections;

/// <summary>
/// An enemy that the hypnotic can daze: battledect starts DisableMovement and, once the daze is
/// over, calls EnableMovement.
/// </summary>
public interface IDazeable
{
    IEnumerator DisableMovement();
    void EnableMovement();
}
