/*
 * Uses InsectMeta's defaults: always selectable, with empty lock text.
 */
using UnityEngine;

public class HouseSpiderMeta : InsectMeta {
	
}
