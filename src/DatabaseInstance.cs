/*
 * Keeps one persistent Database holder. The first instance survives scene loads and initialises
 * character abilities; any later instance destroys its own GameObject.
 */
using UnityEngine;

public class DatabaseInstance : MonoBehaviour
{
    private static DatabaseInstance instance;
    public static DatabaseInstance Instance { get => instance; set => instance = value; }

	public Database data;
	
   private void Awake()
   {
       if ( Instance == null ) {
           Instance = this;
           DontDestroyOnLoad(this);
           
           Database.Characters.InitAbilities();
           
           return;
       }

       Destroy(gameObject);
   }
}
