/*
 * Runs a deep-sea boss fight on a floor of hexagon tiles. After the boss's spawn animation, a loop
 * runs while the game is playing: the boss summons a mixed wave, keeps making ranged attacks until
 * no enemies are left, and then performs its special. The boss calls DropHexagons and
 * RestoreHexagons through the handlers given to it at spawn. Those two methods share droppedTiles
 * with the tile coroutines. A tile coroutine stops as soon as its tile leaves that list, and
 * Resume brings any dropped tiles back up.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
internal class LevelBossDeepSea : BossMiniGame
{
	private BossDeepSea2 boss;
    
    private Transform[]   droppableTiles;
    /// <summary>
    /// Each number is an index into droppableTiles, which follows the child order of the
    /// SpecialLevel object. Each index must be below that child count.
    /// </summary>
    private readonly int[][] dropPatterns = new int[][]{
        new int[]{ 1, 3, 5, 9, 15, 19, 21, 23 }, // 짝수줄
		new int[]{ 2, 10, 14, 22 },              // 홀수줄
		new int[]{ 1, 2, 3, 21, 22, 23 },        // 가로 한줄 (위/아래 2줄씩)
		new int[]{ 5, 9, 10, 14, 15, 19 },       // 세로 한줄 (가운대 1개만)
    };

    /// <summary>
    /// This is set when tiles drop, and cleared by the first restore coroutine that finishes.
    /// </summary>
    private bool tilesDropped = false;

    /// <summary>
    /// This holds the tiles that are dropping or down. Clearing it makes their drop coroutines quit
    /// on their next frame.
    /// </summary>
    private LinkedList<Transform> droppedTiles = new LinkedList<Transform>();


	public LevelBossDeepSea(RangerType[] rangerTypes, bool hardMode) : base(rangerTypes, true, true, hardMode)
	{
		autoSpawnAmmo = true;
		autoSpawnBox = false;
	}
	
	protected override EnemyBoss SpawnBoss() {
		GameObject go = Resources.Load<GameObject> ("Prefabs/Enemy/Boss/BossDeepSea2");
		GameObject go2 = (GameObject)Object.Instantiate (go);
		boss = go2.GetComponent<BossDeepSea2>();
		boss.SpawnVortex = true;
		boss.Parent = enemyManagerTransform;
		boss.SetHandler (DropHexagons, RestoreHexagons);
		boss.Spawn (-1, go.transform.position);

        GameObject obj =  GameObject.FindWithTag("SpecialLevel");
		// The tiles are collected here, so SpawnBoss must run before the boss can call
		// DropHexagons.
		droppableTiles = new Transform[obj.transform.childCount];
        int i = 0;
        foreach(Transform child in obj.transform){
            droppableTiles[i++] = child;
        }
        
		return boss;
	}

    protected override IEnumerator CMiniGame () {
        float timeAnimation = boss.EnemyAnimation["Spawn"].length;
        yield return new WaitForSeconds(timeAnimation);

        while (gameManager.Playing) {
            yield return StartCoroutine (doSpawnBoredom());

			// The ranged attack, idle and a 2 second pause repeat until every summoned enemy is
			// dead, and only then does the special run.
			while (ActiveEnemyCount > 0) {
                   yield return StartCoroutine (boss.DoRange ());
                   boss.PlayIdle();
                   yield return new WaitForSeconds (2f);
			}
            yield return StartCoroutine(boss.DoSpecial());
        }
    }
    private IEnumerator doSpawnBoredom(){
        //spawn both types of borerina simultaniously
        float timeAnimation = boss.EnemyAnimation["Summon"].length;
        boss.EnemyAnimation.Play("Summon");
        SpawnBoredom();
        yield return new WaitForSeconds(timeAnimation);
    }

    private void SpawnBoredom() {
		// This rolls 5 to 14 in total. The first entry gets 3 up to that total, and the second
		// gets the rest. For example, 10 in total with 4 in the first entry leaves 6 in the
		// second.
		int borerinaCount = UnityEngine.Random.Range (5, 15);
		int borerinaArmouredCount = UnityEngine.Random.Range (3, borerinaCount + 1);
        GameLevel.WaveEnemy[] wave = new GameLevel.WaveEnemy[] {
			new GameLevel.WaveEnemy(11, borerinaArmouredCount),
			new GameLevel.WaveEnemy(12, borerinaCount - borerinaArmouredCount)
        };     
        SpawnWaveEnemy (wave);

	}

    private void RestoreHexagons(){
        // Restore coroutines are started before the list is cleared. The clear then makes any drop
        // coroutine that is still running stop.
        foreach(Transform groundTransform in droppedTiles){
            StartCoroutine(CRestoreTile(groundTransform));
        }
        droppedTiles.Clear();
    }

    private void DropHexagons(){
        // One pattern is picked at random. Each of its tiles starts its own drop coroutine and is
        // recorded in droppedTiles.
        int[] pattern = dropPatterns[Random.Range(0, dropPatterns.Length)];
        for(int i=0; i < pattern.Length ; ++i){
            Transform groundTransform = droppableTiles[pattern[i]];
            StartCoroutine(CDropTile(groundTransform));
            droppedTiles.AddLast(groundTransform);
        }
        tilesDropped = true;
    }
	

    IEnumerator CDropTile (Transform groundTransform) {
        Vector3 pos = groundTransform.position;
        float startY = pos.y;
        float time = 0f;
        float dur = 1f;
        float height = Random.Range(0.1f, 0.5f); // 올라오는 높이 양
        // The int overload returns -1 or 0, so the first direction is up half the time.
        bool up = Random.Range(-1, 1) < 0;
        float t = 0;
        while (time < 1f) {
            yield return null;
            if (!droppedTiles.Contains(groundTransform)) yield break;
            float delta = Time.deltaTime;
            if (delta > 0) {
                // 시간 증가는 delta 시간에만 비례하도록 한다
                time += delta;

                // t fills in about 0.05 seconds and then flips direction, so the tile shakes
                // between plus and minus height for about one second of play.
                t += delta * 20;
                if (t > 1f) {
                    up = !up;
                    t = 0;
                }
                if (up) {
                    pos.y = Mathf.Lerp(pos.y, height, t);
                } else {
                    pos.y = Mathf.Lerp(pos.y, -height, t);
                }
                Debug.Log ("OldPosGround: " + groundTransform.position);
                Debug.Log ("New Pos Ground: " + pos);
    			groundTransform.position = pos;
                Debug.Log ("CurrentPosGround: " + groundTransform.position);
            }
        }
        time = 0;
        // The rise speeds up because pos.y gains the running time each frame. The tile is hidden
        // when the rise ends.
        while (time < dur) {
            yield return null;
            if (!droppedTiles.Contains(groundTransform)) yield break;
            time += Time.deltaTime;
            pos.y += time;
			groundTransform.position = pos;
        }
        groundTransform.gameObject.SetActive (false);
    }

    IEnumerator CRestoreTile (Transform groundTransform) {
        // The tile is reactivated first, so a tile that was already hidden shows again.
        groundTransform.gameObject.SetActive (true);
        Vector3 pos = groundTransform.position;

		float time = 0f;
		float dur = 1f;
		while (time < dur) {
			yield return null;
			time += Time.deltaTime;
			// Over about one second, y is eased toward 0, and the lerp factor grows with time.
			pos.y = Mathf.Lerp(pos.y, 0, time);
			groundTransform.position = pos;
		}
		if (tilesDropped) {
			tilesDropped = false;
		}
    }

    protected override void Resume()
    {
   	 base.Resume();
        //타일들이 내려간 상태이면 다시 올리자
		if (tilesDropped) {
           foreach(Transform groundTransform in droppedTiles){
               StartCoroutine(CRestoreTile(groundTransform));
           }
           droppedTiles.Clear();
        }
    }
    
    /// <summary>
    /// The caller is not used. The whole boss is appended while it is alive.
    /// </summary>
    public override GameEntity[] GetMeleeableEnemies(OwnRanger caller) {
		GameEntity[] otherEnemies = GetMeleeableEnemies ();
		GameEntity[] retVal;
		if (boss != null && boss.Health > 0) {
			int length = otherEnemies.Length;
			retVal = new GameEntity[length + 1];
			System.Array.Copy (otherEnemies, 0, retVal, 0, length);
			retVal [length] = boss;
		} else {
			retVal = otherEnemies;
		}
		return retVal;
	}

}
