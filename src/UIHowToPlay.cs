/*
 * Steps through tutorial pages, each pairing a sprite path from images with a localization term
 * from descriptions at the same index. LoadTutorial returns the index it actually settled on and
 * callers store it back, so steps past either end wrap around or stay put depending on
 * doWrapAround.
 */
using UnityEngine;
using UnityEngine.UI;

using I2.Loc;

using System.Collections.Generic;

using Altitude;
using Torrobex.Game;

public class UIHowToPlay : MonoBehaviour {


    [SerializeField]
    Image rootImage;

    [SerializeField]
    Text rootTextDesc;

    [Tooltip("If not null, it will be populated")]
    [SerializeField]
    Text optionalPageNumber;

	[SerializeField]
	bool doWrapAround = false;
	
	
    [Header("Tutorials - make sure they match")]

	[ResourcePath(typeof(Sprite))]
    [SerializeField]
    List<string> images;

    [I2Term]
    [SerializeField]
    List<string>    descriptions;


    int index;
    
    void Start()
    {
        index = 0;
        index = LoadTutorial(index);
    }

    public void OnBtnNext()
    {
        index++;
        index = LoadTutorial(index);
    }

    public void OnBtnPrev()
    {
        index--;
        index = LoadTutorial(index);
    }

    /// <summary>
    /// Returns val without loading anything when a reference or list is missing or empty; a size
    /// mismatch only logs a warning.
    /// </summary>
    int LoadTutorial(int val)
    {
        if (rootImage == null) return val;
        if (rootTextDesc == null) return val;
        if (images == null || images.Count < 1) return val;
        if (descriptions == null || descriptions.Count < 1) return val;
        if (   descriptions.Count != images.Count) {
            Log.Warning("UIHowToPlay: Images and descriptions are not the same size!"); 
        
        }

        // if index is greater than the expected array sizes, return the max
		if (val >= images.Count || val >= descriptions.Count) {
			if (doWrapAround) {
				val = 0;
			} else {
				return val - 1;
			}
		}
        // index is below zero, start from the top of the list
		if (val < 0) {
			if (doWrapAround) {
				val = images.Count - 1;
			} else {
				return 0;
			}
		}
		
        rootImage.sprite = Resources.Load<Sprite>(images[val]);
        rootTextDesc.text = I2LocUtil.Get(descriptions[val]);
        // The displayed page number is one-based.
        if (optionalPageNumber!= null) optionalPageNumber.text = (val + 1).ToString();
        return val;
    }
}
