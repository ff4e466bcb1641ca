/*
 * Counts frames in Update, and every frequency seconds a coroutine averages them, tracks the
 * lowest value as an int and redraws the label. Game's BeforeRestart resets that lowest value.
 */
using UnityEngine;

/// <summary> 
/// HUD FPS Counter.
/// Shows frames/second and the lowest value seen in a tk2dTextMesh. 
/// </summary>  
public class HUDFPS : CachedBehaviour 
{
	public tk2dTextMesh FPSLabel;
	private float lastFPS;
	private float accum;
	private int frames;
	public float frequency = 0.5F;
	public int nbDecimal = 1;
	private int minFps = 500;
	
	protected void Start()  
	{    	
		StartCoroutine(FPS());
		Game.Instance.BeforeRestart += Game_BeforeRestart;
	}

	protected void Update()
	{
		// Dividing timeScale by the scaled deltaTime gives 1 over the unscaled frame time: at
		// timeScale 0.885 and 60 real frames per second, 0.885 / (0.885/60) = 60.
		accum += Time.timeScale / Time.deltaTime;
		++frames;
	}
	
    System.Collections.IEnumerator FPS() 
    {	    
		while (true)
		{
			// Update the FPS frequently
			yield return new WaitForSeconds(frequency);
            var fps = accum / frames;
			accum = 0;
			frames = 0;
			
			if (fps != lastFPS)
			{
				lastFPS = fps;
				if (fps < minFps) minFps = (int)fps;
				UpdateLabel(fps);
			}
		}
	}
	
	private void UpdateLabel(float fps)
	{
		var str = fps.ToString("f" + Mathf.Clamp(nbDecimal, 0, 10)) + " / " + minFps;  
		FPSLabel.text = str;
        FPSLabel.color = fps >= 30 ? Color.green : (fps > 10 ? Color.yellow : Color.red);
        FPSLabel.Commit();
	}

    private void Game_BeforeRestart(bool isInGame)
    {
        minFps = 500;
    }
}
