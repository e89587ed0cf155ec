using UnityEngine;

/// <summary>
/// Both methods are empty, so attaching this has no runtime effect.
/// </summary>
public class text : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
