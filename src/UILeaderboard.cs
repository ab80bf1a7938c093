/*
 * Fills a fixed number of leaderboard rows for one level from the flight SDK's high scores and
 * Facebook user data. Init clones the single prefab row into friendScoreCount rows under the same
 * parent. Register hooks photo and high-score events so that any update redraws the rows through
 * RefreshScores. RefreshScores does nothing until Init has built the rows, and Unregister removes
 * the static event subscriptions that Register added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Altitude;
using Torrobex.Game;



[System.Serializable]
public class UILeaderboard
{
    /// <summary>
    /// Row used both as slot 0 and as the template for the other slots; its parent becomes the
    /// parent of every clone.
    /// </summary>
    public UIFriendScore friendScorePrefab;

    public int friendScoreCount = 3;
   

    // Game Objects to show/hide depending on whether there are scores to show
    public GameObject[] showIfHaveScores;

    // UI
    UIFriendScore[] friendScores;

    int levelNumber;

    public UILeaderboard(){

    }


    public void Init(int level)
    {
        levelNumber = level;

        if (friendScorePrefab != null && friendScoreCount > 0)
        {
            // Example: friendScoreCount 3 keeps the prefab in slot 0 and creates two clones for
            // slots 1 and 2. A failed instantiation leaves its slot null, which RefreshScores
            // skips.
            friendScores = new UIFriendScore[friendScoreCount];
            friendScores[0] = friendScorePrefab;
            for (int i = 1; i < friendScoreCount; ++i)
            {
                GameObject go = GameObject.Instantiate(friendScorePrefab.gameObject);
                if (go == null) continue;

                go.transform.SetParent(friendScorePrefab.transform.parent);
                go.transform.localScale = Vector3.one;
                friendScores[i] = go.GetComponent<UIFriendScore>();
            }
        }
    }


    public void Register()
    {
        FBHelper.OnPhotoUpdate += OnPhotoUpdate;
        FlightHelper.OnHighScoreUpdate += RefreshScores;
    }


    public void Unregister()
    {
        FBHelper.OnPhotoUpdate -= OnPhotoUpdate;
        FlightHelper.OnHighScoreUpdate -= RefreshScores;
    }
    

   
    private void OnPhotoUpdate(FBHelper.User user)
    {
        RefreshScores();
    }


    public void RefreshScores(){

        if (friendScores == null)
            return;

        List<FlightHelper.LevelHighScore> scores = null;
        // Scores are shown only when the SDK is ready and returns a list; a null list hides the
        // whole group.
        bool showUI = (Flight.FlightSDK.State == Flight.SDKState.Ready);
        if (showUI)
        {
            scores = FlightHelper.GetHighScores(levelNumber);
            if (scores == null)
            {
                showUI = false;
            }
        }

        // Hide if no scores
        foreach (GameObject go in showIfHaveScores)
            go.SetActive(showUI);

        if (!showUI)
            return;

        // An empty but non-null list is treated as still loading rather than as having no scores.
        if (scores.Count <= 0)
        {
            // Show loading

            foreach (var friendScore in friendScores)
            {
                if (friendScore == null) continue;
                friendScore.SetLoading();
            }

            return;
        }

        for (int i = 0; i < friendScores.Length; ++i)
        {
            string name = string.Empty;
            int score = -1;
            Sprite sprite = null;

            // Slots past the end of the list, or whose user is not found, are still shown with an
            // empty name, score -1 and no photo. With 2 scores and 3 slots, slot 3 gets rank 3 and
            // score -1.
            if (scores.Count > i)
            {
                FBHelper.User user = FBHelper.GetUser(scores[i].fbId);
                if (user != null)
                {
                    name = user.firstName;
                    sprite = user.photo;
                    score = scores[i].score;
                }
            }

            var friendScore = friendScores[i];
            if (friendScore == null)
                continue;

            friendScore.Fill(i + 1, name, score, sprite);
            friendScore.gameObject.SetActive(true);
        }
    }



}
