/*
 * Runs the editor's per-frame input and drawing. Keyboard shortcuts pick the drawing tool or
 * trigger undo and redo. A mouse ray picks a voxel cell, and a left-button drag defines a box that
 * is passed to applyToolToSelection for every enabled mirror axis and, with limb symmetry, again
 * for the matching bone. Then the meshes are rebuilt, history is saved and a sound plays. Each
 * frame also draws hover cursors with the same mirroring, marker gizmos for special voxels, and
 * the projectile bounds, then orbits, pans or zooms the camera pivot; lastCursorPos is refreshed
 * last so the next frame's mouse delta starts here. The static helpers build the add-on folder
 * tree and list item or project file names per armature and item type.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Newtonsoft.Json;

public partial class ItemCreator : MonoBehaviour {
	/// <summary>
	/// Runs once per frame. The drag fields set in the click logic feed the cursor drawing later in
	/// the same call, so the order of the sections matters.
	/// </summary>
	void Update() {
		// Sampled once per frame. It blocks starting a drag and scroll zooming while the pointer
		// is over a UI element, so clicks and scrolls on panels do not edit voxels or move the
		// camera.
		bool pointerOverUI = EventSystem.current.IsPointerOverGameObject();

		// Shortcuts are ignored while a popup is open or a text field is being edited, so typing
		// letters into a field does not switch tools. windowFocus is the value stored on a
		// previous frame, because it is only refreshed inside the editing block below.
		if(windowFocus && !popupActive && !isEditingText) {
			#region Key Inputs

			// Key shortcuts for tools
			if(character != null) {
				// Only one shortcut is handled per frame because of the else-if chain. Each branch
				// sets the tool, mirrors it into the dropdown and then calls SetTool.
				if(currentPanelTransform.name == "Draw") {
					if(Input.GetKeyDown(KeyCode.A)) {
						curTool = Tool.Add;
						// The cast relies on the dropdown's options being in the same order as the
						// Tool enum values.
						toolDropdown.value = (int)curTool;
						SetTool();
					}
					else if(Input.GetKeyDown(KeyCode.D)) {
						curTool = Tool.Delete;
						toolDropdown.value = (int)curTool;
						SetTool();
					}
					else if(Input.GetKeyDown(KeyCode.P)) {
						curTool = Tool.Paint;
						toolDropdown.value = (int)curTool;
						SetTool();
					}
					else if(Input.GetKeyDown(KeyCode.E)) {
						curTool = Tool.Eyedrop;
						toolDropdown.value = (int)curTool;
						SetTool();
					}
					else if(Input.GetKeyDown(KeyCode.M)) {
						curTool = Tool.Move;
						toolDropdown.value = (int)curTool;
						SetTool();
					}
					else if(Input.GetKeyDown(KeyCode.J)) {
						// For non-armor items J and R are still consumed by the else-if chain but
						// change nothing.
						if(curItemType == ItemType.Armor) {
							curTool = Tool.Joint;
							toolDropdown.value = (int)curTool;
							SetTool();
						}
					}
					else if(Input.GetKeyDown(KeyCode.R)) {
						if(curItemType == ItemType.Armor) {
							curTool = Tool.Robe;
							toolDropdown.value = (int)curTool;
							SetTool();
						}
					}
				}
			}

			// Control key commands, undo, redo
			if(history != null) {
				// Only the left Control key is checked; with it held, Z undoes and Y redoes.
				// Nothing happens until history exists.
				if(Input.GetKey(KeyCode.LeftControl)) {
					if(Input.GetKeyDown(KeyCode.Z)) {
						 Undo();
					}
					else if(Input.GetKeyDown(KeyCode.Y)) {
						Redo();
					}
				}
			}

			#endregion
		}

		if(editing) {
			#region Camera Movement

			// On regaining focus the stored cursor position is reset, so mouse travel made while
			// unfocused does not become a camera jump on the next frame.
			if(!windowFocus && Application.isFocused) {
				lastCursorPos = Input.mousePosition;
				windowFocus = true;
			}
			else if(windowFocus && !Application.isFocused) {
				windowFocus = false;
			}

			// Do not handle the following inputs if the window is not focused or a modal window is open
			if(windowFocus && !popupActive) {
				RaycastHit voxelHit;
				Ray ray = cam.ScreenPointToRay(Input.mousePosition);
				// Builds a single-bit mask from the layer index so the cast only hits objects on
				// that layer.
				LayerMask mask = (1 << LayerMask.NameToLayer("WorldUI"));

				// Cast a ray to the world ui layer to make sure a panel is not blocking the cast
				if(!Physics.Raycast(ray, out voxelHit, 1000f, mask)) {
					mask = 1 << LayerMask.NameToLayer("Default");

					if(Physics.Raycast(ray, out voxelHit, 1000f, mask)) {
						// Position of the bone being edited, kept for the limb symmetry comparison
						// with its counterpart bone.
						Vector3 visualBoneOffset = bones[curBoneIndex].position;

						// The hit is moved half a voxel up the axis of the struck face, so rounding
						// just below or above the face plane floors to the same cell.
						Vector3 viPosF = voxelHit.point + Vector3.Scale(voxelHit.normal, voxelHit.normal) * 0.5f;
						Vector3Int viPosInt = new Vector3Int((int)Mathf.Floor(viPosF.x), (int)Mathf.Floor(viPosF.y), (int)Mathf.Floor(viPosF.z));
						Vector3 normalF = voxelHit.normal;
						// For axis-aligned faces, rounding gives a unit integer normal such as
						// (0,0,-1), which can be added to cell coordinates.
						Vector3Int normalInt = new Vector3Int((int)Mathf.Round(normalF.x), (int)Mathf.Round(normalF.y), (int)Mathf.Round(normalF.z));

						// Floor of a hit on a face with a positive normal lands in the voxel on
						// the far side, so step back one along the normal to get the voxel that
						// was struck. A hit at x = 3.0 on the +X face moves to 3.5 and floors to 3,
						// and subtracting (1,0,0) gives voxel 2; a hit at x = 2.0 on the -X face
						// of voxel 2 moves to 2.5 and floors to 2 itself.
						if(normalInt.x + normalInt.y + normalInt.z > 0) {
							viPosInt -= normalInt;
						}
						// The Add tool targets the empty cell in front of the struck face instead
						// of the struck voxel. For example, a hit on the +X face of voxel 2 gives
						// 3.
						if(curTool == Tool.Add) {
							viPosInt += normalInt;
						}


						// A drag can only begin off the UI and while no drag is active. The first
						// cell is fixed as the box's start corner.
						if(Input.GetMouseButtonDown(0) && !dragging && !pointerOverUI) {
							dragStartPos = viPosInt;
							dragging = true;
						}
						else if(Input.GetMouseButtonUp(0) && dragging) {
							// On release the hovered cell becomes the box's far corner, and all
							// edits for this stroke are applied below before the cursor is
							// redrawn.
							dragEndPos = viPosInt;

							dragging = false;

							// The same collection is passed to every applyToolToSelection call for
							// the current bone, so the original and mirrored boxes of one stroke
							// go into one set.
							Dictionary<Vector3Int, VoxelData> voxelsToChange = new Dictionary<Vector3Int, VoxelData>();

							#region Symmetry

							// The drag box as drawn is applied first, before any mirrored copies.
							applyToolToSelection(dragStartPos, dragEndPos, curBoneIndex, curLayerIndex, curJointIndex, voxelsToChange);

							visualBoneOffset = bones[curBoneIndex].position;

							Vector3Int globalVoxelSymmetryOrigin = voxelSymmetryOrigin;
							Vector3Int oddOffset = oddWidthOffset;

							// Positions are taken relative to the symmetry origin, shifted by
							// oddWidthOffset. A mirrored coordinate is then origin - local =
							// 2*origin - p - odd. For example, origin.x 2, odd.x 0 and drag x 5
							// give local 3 and a mirrored x of -1.
							Vector3Int localDragStartPos = dragStartPos - globalVoxelSymmetryOrigin + oddOffset;
							Vector3Int localDragEndPos = dragEndPos - globalVoxelSymmetryOrigin + oddOffset;

							Vector3Int mirrorStartPos;
							Vector3Int mirrorEndPos;

							// The nesting visits each enabled axis combination once: X, Y, XY, Z,
							// XZ, YZ and XYZ. This gives the original box plus up to seven
							// mirrored boxes.
							if(voxelSymmetryX) {
								mirrorStartPos = new Vector3Int(globalVoxelSymmetryOrigin.x - localDragStartPos.x, dragStartPos.y, dragStartPos.z);
								mirrorEndPos = new Vector3Int(globalVoxelSymmetryOrigin.x - localDragEndPos.x, dragEndPos.y, dragEndPos.z);
								applyToolToSelection(mirrorStartPos, mirrorEndPos, curBoneIndex, curLayerIndex, curJointIndex, voxelsToChange);
							}

							if(voxelSymmetryY) {
								mirrorStartPos = new Vector3Int(dragStartPos.x, globalVoxelSymmetryOrigin.y - localDragStartPos.y, dragStartPos.z);
								mirrorEndPos = new Vector3Int(dragEndPos.x, globalVoxelSymmetryOrigin.y - localDragEndPos.y, dragEndPos.z);
								applyToolToSelection(mirrorStartPos, mirrorEndPos, curBoneIndex, curLayerIndex, curJointIndex, voxelsToChange);

								if(voxelSymmetryX) {
									mirrorStartPos = new Vector3Int(globalVoxelSymmetryOrigin.x - localDragStartPos.x, globalVoxelSymmetryOrigin.y - localDragStartPos.y, dragStartPos.z);
									mirrorEndPos = new Vector3Int(globalVoxelSymmetryOrigin.x - localDragEndPos.x, globalVoxelSymmetryOrigin.y - localDragEndPos.y, dragEndPos.z);
									applyToolToSelection(mirrorStartPos, mirrorEndPos, curBoneIndex, curLayerIndex, curJointIndex, voxelsToChange);
								}
							}

							if(voxelSymmetryZ) {
								mirrorStartPos = new Vector3Int(dragStartPos.x, dragStartPos.y, globalVoxelSymmetryOrigin.z - localDragStartPos.z);
								mirrorEndPos = new Vector3Int(dragEndPos.x, dragEndPos.y, globalVoxelSymmetryOrigin.z - localDragEndPos.z);
								applyToolToSelection(mirrorStartPos, mirrorEndPos, curBoneIndex, curLayerIndex, curJointIndex, voxelsToChange);

								if(voxelSymmetryX) {
									mirrorStartPos = new Vector3Int(globalVoxelSymmetryOrigin.x - localDragStartPos.x, dragStartPos.y, globalVoxelSymmetryOrigin.z - localDragStartPos.z);
									mirrorEndPos = new Vector3Int(globalVoxelSymmetryOrigin.x - localDragEndPos.x, dragEndPos.y, globalVoxelSymmetryOrigin.z - localDragEndPos.z);
									applyToolToSelection(mirrorStartPos, mirrorEndPos, curBoneIndex, curLayerIndex, curJointIndex, voxelsToChange);
								}
								if(voxelSymmetryY) {
									mirrorStartPos = new Vector3Int(dragStartPos.x, globalVoxelSymmetryOrigin.y - localDragStartPos.y, globalVoxelSymmetryOrigin.z - localDragStartPos.z);
									mirrorEndPos = new Vector3Int(dragEndPos.x, globalVoxelSymmetryOrigin.y - localDragEndPos.y, globalVoxelSymmetryOrigin.z - localDragEndPos.z);
									applyToolToSelection(mirrorStartPos, mirrorEndPos, curBoneIndex, curLayerIndex, curJointIndex, voxelsToChange);

									if(voxelSymmetryX) {
										mirrorStartPos = new Vector3Int(globalVoxelSymmetryOrigin.x - localDragStartPos.x, globalVoxelSymmetryOrigin.y - localDragStartPos.y, globalVoxelSymmetryOrigin.z - localDragStartPos.z);
										mirrorEndPos = new Vector3Int(globalVoxelSymmetryOrigin.x - localDragEndPos.x, globalVoxelSymmetryOrigin.y - localDragEndPos.y, globalVoxelSymmetryOrigin.z - localDragEndPos.z);
										applyToolToSelection(mirrorStartPos, mirrorEndPos, curBoneIndex, curLayerIndex, curJointIndex, voxelsToChange);
									}
								}
							}

							// Generate the mesh before including symmetry bones
							generateMesh(curBoneIndex, !showDefaultVoxels, meshDatas, true);

							// With limb symmetry the whole stroke, including its voxel-symmetry
							// copies, is repeated on the bone found as the current bone's
							// counterpart.
							if(limbSymmetry) {
								// Find symmetrical bone and joint indices
								int symmetricalBoneIndex = findSymmetricalBoneIndex(curBoneIndex);
								// The joint index goes through the same bone lookup, so joint
								// indices are mapped as bone indices here.
								int symmetricalJointIndex = findSymmetricalBoneIndex(curJointIndex);

								// Find what axis the bone is positioned differently on
								Vector3 symmetricalBoneOffset = bones[symmetricalBoneIndex].position;
								Vector3 bonePositionDif = visualBoneOffset - symmetricalBoneOffset;

								// Picks the first of x, y and z on which the two bones' positions
								// differ. For example, bones at (2,1,0) and (-2,1,0) differ by
								// (4,0,0), which gives axis 0. If the positions match, the result
								// is -1.
								int axis = Mathf.Approximately(bonePositionDif[0], 0) ?
												(Mathf.Approximately(bonePositionDif[1], 0) ?
													(Mathf.Approximately(bonePositionDif[2], 0) ? -1 : 2) :
														(1)) :
															(0);

								// On the chosen axis a cell p maps to -(p+1): cell 3 becomes -4
								// and cell 0 becomes -1. This mirrors cells across the boundary at
								// coordinate 0. With axis -1 the multiplier is (1,1,1) and the
								// offset is zero, so the coordinates are unchanged.
								Vector3Int negMultiplier = new Vector3Int(axis == 0 ? -1 : 1, axis == 1 ? -1 : 1, axis == 2 ? -1 : 1);
								Vector3Int offset = new Vector3Int(axis == 0 ? 1 : 0, axis == 1 ? 1 : 0, axis == 2 ? 1 : 0);

								Vector3Int symStartPos = (dragStartPos + offset) * negMultiplier;
								Vector3Int symEndPos = (dragEndPos + offset) * negMultiplier;

								// The origin gets the same -(p+1) mapping and the local offsets
								// are only negated. Each mirrored coordinate then equals the limb
								// mirror of the matching image on the current bone: -(o+1) + (p -
								// o + odd) = -(2o - p - odd + 1).
								Vector3Int symGblVoxelSymOrigin = (voxelSymmetryOrigin + offset) * negMultiplier;
								Vector3Int symLocDragStartPos = localDragStartPos * negMultiplier;
								Vector3Int symLocDragEndPos = localDragEndPos * negMultiplier;

								#region Symmetry Copy

								// Starts a separate collection, so the positions gathered for the
								// current bone are not passed along with the symmetrical bone's
								// boxes.
								voxelsToChange = new Dictionary<Vector3Int, VoxelData>();

								// The layer index stays the same, while the bone and joint switch
								// to their symmetrical counterparts.
								applyToolToSelection(symStartPos, symEndPos, symmetricalBoneIndex, curLayerIndex, symmetricalJointIndex, voxelsToChange);

								if(voxelSymmetryX) {
									mirrorStartPos = new Vector3Int(symGblVoxelSymOrigin.x - symLocDragStartPos.x, symStartPos.y, symStartPos.z);
									mirrorEndPos = new Vector3Int(symGblVoxelSymOrigin.x - symLocDragEndPos.x, symEndPos.y, symEndPos.z);
									applyToolToSelection(mirrorStartPos, mirrorEndPos, symmetricalBoneIndex, curLayerIndex, symmetricalJointIndex, voxelsToChange);
								}

								if(voxelSymmetryY) {
									mirrorStartPos = new Vector3Int(symStartPos.x, symGblVoxelSymOrigin.y - symLocDragStartPos.y, symStartPos.z);
									mirrorEndPos = new Vector3Int(symEndPos.x, symGblVoxelSymOrigin.y - symLocDragEndPos.y, symEndPos.z);
									applyToolToSelection(mirrorStartPos, mirrorEndPos, symmetricalBoneIndex, curLayerIndex, symmetricalJointIndex, voxelsToChange);

									if(voxelSymmetryX) {
										mirrorStartPos = new Vector3Int(symGblVoxelSymOrigin.x - symLocDragStartPos.x, symGblVoxelSymOrigin.y - symLocDragStartPos.y, symStartPos.z);
										mirrorEndPos = new Vector3Int(symGblVoxelSymOrigin.x - symLocDragEndPos.x, symGblVoxelSymOrigin.y - symLocDragEndPos.y, symEndPos.z);
										applyToolToSelection(mirrorStartPos, mirrorEndPos, symmetricalBoneIndex, curLayerIndex, symmetricalJointIndex, voxelsToChange);
									}
								}

								if(voxelSymmetryZ) {
									mirrorStartPos = new Vector3Int(symStartPos.x, symStartPos.y, symGblVoxelSymOrigin.z - symLocDragStartPos.z);
									mirrorEndPos = new Vector3Int(symEndPos.x, symEndPos.y, symGblVoxelSymOrigin.z - symLocDragEndPos.z);
									applyToolToSelection(mirrorStartPos, mirrorEndPos, symmetricalBoneIndex, curLayerIndex, symmetricalJointIndex, voxelsToChange);

									if(voxelSymmetryX) {
										mirrorStartPos = new Vector3Int(symGblVoxelSymOrigin.x - symLocDragStartPos.x, symStartPos.y, symGblVoxelSymOrigin.z - symLocDragStartPos.z);
										mirrorEndPos = new Vector3Int(symGblVoxelSymOrigin.x - symLocDragEndPos.x, symEndPos.y, symGblVoxelSymOrigin.z - symLocDragEndPos.z);
										applyToolToSelection(mirrorStartPos, mirrorEndPos, symmetricalBoneIndex, curLayerIndex, symmetricalJointIndex, voxelsToChange);
									}
									if(voxelSymmetryY) {
										mirrorStartPos = new Vector3Int(symStartPos.x, symGblVoxelSymOrigin.y - symLocDragStartPos.y, symGblVoxelSymOrigin.z - symLocDragStartPos.z);
										mirrorEndPos = new Vector3Int(symEndPos.x, symGblVoxelSymOrigin.y - symLocDragEndPos.y, symGblVoxelSymOrigin.z - symLocDragEndPos.z);
										applyToolToSelection(mirrorStartPos, mirrorEndPos, symmetricalBoneIndex, curLayerIndex, symmetricalJointIndex, voxelsToChange);

										if(voxelSymmetryX) {
											mirrorStartPos = new Vector3Int(symGblVoxelSymOrigin.x - symLocDragStartPos.x, symGblVoxelSymOrigin.y - symLocDragStartPos.y, symGblVoxelSymOrigin.z - symLocDragStartPos.z);
											mirrorEndPos = new Vector3Int(symGblVoxelSymOrigin.x - symLocDragEndPos.x, symGblVoxelSymOrigin.y - symLocDragEndPos.y, symGblVoxelSymOrigin.z - symLocDragEndPos.z);
											applyToolToSelection(mirrorStartPos, mirrorEndPos, symmetricalBoneIndex, curLayerIndex, symmetricalJointIndex, voxelsToChange);
										}
									}
								}

								// Rebuilds the counterpart bone's mesh after its boxes are
								// applied, just as the current bone's mesh was rebuilt before this
								// block.
								generateMesh(symmetricalBoneIndex, !showDefaultVoxels, meshDatas, true);
							}
							#endregion

							// Runs after both bones are edited and before the history snapshot.
							// The hover cursor code below then reads the updated origin.
							recalculateVoxelSymmetryOrigin();
							#endregion

							// Save actions to history
							saveToHistory();

							// Played a sound when placing/deleting blocks
							GetComponent<AudioSource>().Play();
						}
						// Outside a drag, the start corner follows the hovered cell, so the cursor
						// covers one cell. During a drag the start stays fixed and only the end
						// moves. On the release frame dragging is already false, so the cursor
						// snaps back to a single cell.
						if(!dragging) {
							dragStartPos = viPosInt;
						}

						// Adjust the highlight when using the draw tool
						dragEndPos = viPosInt;

						// Highlights the box that would be affected; the mirrored cursors below
						// use the same math as the edit on release.
						drawVoxelCursor(dragStartPos, dragEndPos);

						#region Symmetry
						visualBoneOffset = bones[curBoneIndex].position;

						// The origin is read again here rather than reusing the earlier locals,
						// because the release branch may have recalculated it this frame.
						Vector3Int globalVoxelSymmetryOrigin2 = voxelSymmetryOrigin;
						Vector3Int oddOffset2 = oddWidthOffset;

						Vector3Int localDragStartPos2 = dragStartPos - globalVoxelSymmetryOrigin2 + oddOffset2;
						Vector3Int localDragEndPos2 = dragEndPos - globalVoxelSymmetryOrigin2 + oddOffset2;

						Vector3Int cursorStartPos;
						Vector3Int cursorEndPos;

						if(voxelSymmetryX) {
							cursorStartPos = new Vector3Int(globalVoxelSymmetryOrigin2.x - localDragStartPos2.x, dragStartPos.y, dragStartPos.z);
							cursorEndPos = new Vector3Int(globalVoxelSymmetryOrigin2.x - localDragEndPos2.x, dragEndPos.y, dragEndPos.z);
							drawVoxelCursor(cursorStartPos, cursorEndPos);
						}

						if(voxelSymmetryY) {
							cursorStartPos = new Vector3Int(dragStartPos.x, globalVoxelSymmetryOrigin2.y - localDragStartPos2.y, dragStartPos.z);
							cursorEndPos = new Vector3Int(dragEndPos.x, globalVoxelSymmetryOrigin2.y - localDragEndPos2.y, dragEndPos.z);
							drawVoxelCursor(cursorStartPos, cursorEndPos);

							if(voxelSymmetryX) {
								cursorStartPos = new Vector3Int(globalVoxelSymmetryOrigin2.x - localDragStartPos2.x, globalVoxelSymmetryOrigin2.y - localDragStartPos2.y, dragStartPos.z);
								cursorEndPos = new Vector3Int(globalVoxelSymmetryOrigin2.x - localDragEndPos2.x, globalVoxelSymmetryOrigin2.y - localDragEndPos2.y, dragEndPos.z);
								drawVoxelCursor(cursorStartPos, cursorEndPos);
							}
						}

						if(voxelSymmetryZ) {
							cursorStartPos = new Vector3Int(dragStartPos.x, dragStartPos.y, globalVoxelSymmetryOrigin2.z - localDragStartPos2.z);
							cursorEndPos = new Vector3Int(dragEndPos.x, dragEndPos.y, globalVoxelSymmetryOrigin2.z - localDragEndPos2.z);
							drawVoxelCursor(cursorStartPos, cursorEndPos);

							if(voxelSymmetryX) {
								cursorStartPos = new Vector3Int(globalVoxelSymmetryOrigin2.x - localDragStartPos2.x, dragStartPos.y, globalVoxelSymmetryOrigin2.z - localDragStartPos2.z);
								cursorEndPos = new Vector3Int(globalVoxelSymmetryOrigin2.x - localDragEndPos2.x, dragEndPos.y, globalVoxelSymmetryOrigin2.z - localDragEndPos2.z);
								drawVoxelCursor(cursorStartPos, cursorEndPos);
							}
							if(voxelSymmetryY) {
								cursorStartPos = new Vector3Int(dragStartPos.x, globalVoxelSymmetryOrigin2.y - localDragStartPos2.y, globalVoxelSymmetryOrigin2.z - localDragStartPos2.z);
								cursorEndPos = new Vector3Int(dragEndPos.x, globalVoxelSymmetryOrigin2.y - localDragEndPos2.y, globalVoxelSymmetryOrigin2.z - localDragEndPos2.z);
								drawVoxelCursor(cursorStartPos, cursorEndPos);

								if(voxelSymmetryX) {
									cursorStartPos = new Vector3Int(globalVoxelSymmetryOrigin2.x - localDragStartPos2.x, globalVoxelSymmetryOrigin2.y - localDragStartPos2.y, globalVoxelSymmetryOrigin2.z - localDragStartPos2.z);
									cursorEndPos = new Vector3Int(globalVoxelSymmetryOrigin2.x - localDragEndPos2.x, globalVoxelSymmetryOrigin2.y - localDragEndPos2.y, globalVoxelSymmetryOrigin2.z - localDragEndPos2.z);
									drawVoxelCursor(cursorStartPos, cursorEndPos);
								}
							}
						}

						// Hover version of the limb symmetry. Only the bone counterpart is needed,
						// since drawing the cursor does not use the joint.
						if(limbSymmetry) {
							// Find symmetrical bone
							int symmetricalBoneIndex = findSymmetricalBoneIndex(curBoneIndex);

							// Find what axis the bone is positioned differently on
							Vector3 symmetricalBoneOffset = bones[symmetricalBoneIndex].position;
							Vector3 bonePositionDif = visualBoneOffset - symmetricalBoneOffset;

							int axis = Mathf.Approximately(bonePositionDif[0], 0) ?
											(Mathf.Approximately(bonePositionDif[1], 0) ?
												(Mathf.Approximately(bonePositionDif[2], 0) ? -1 : 2) :
													(1)) :
														(0);

							Vector3Int negMultiplier = new Vector3Int(axis == 0 ? -1 : 1, axis == 1 ? -1 : 1, axis == 2 ? -1 : 1);
							Vector3Int offset = new Vector3Int(axis == 0 ? 1 : 0, axis == 1 ? 1 : 0, axis == 2 ? 1 : 0);

							Vector3Int symStartPos = (dragStartPos + offset) * negMultiplier;
							Vector3Int symEndPos = (dragEndPos + offset) * negMultiplier;

							Vector3Int symGblVoxelSymOrigin = (voxelSymmetryOrigin + offset) * negMultiplier;
							// Uses the hover-based local offsets from this section, not the ones
							// computed on release.
							Vector3Int symLocDragStartPos = localDragStartPos2 * negMultiplier;
							Vector3Int symLocDragEndPos = localDragEndPos2 * negMultiplier;

							#region Symmetry Hover Visual

							drawVoxelCursor(symStartPos, symEndPos);

							if(voxelSymmetryX) {
								cursorStartPos = new Vector3Int(symGblVoxelSymOrigin.x - symLocDragStartPos.x, symStartPos.y, symStartPos.z);
								cursorEndPos = new Vector3Int(symGblVoxelSymOrigin.x - symLocDragEndPos.x, symEndPos.y, symEndPos.z);
								drawVoxelCursor(cursorStartPos, cursorEndPos);
							}

							if(voxelSymmetryY) {
								cursorStartPos = new Vector3Int(symStartPos.x, symGblVoxelSymOrigin.y - symLocDragStartPos.y, symStartPos.z);
								cursorEndPos = new Vector3Int(symEndPos.x, symGblVoxelSymOrigin.y - symLocDragEndPos.y, symEndPos.z);
								drawVoxelCursor(cursorStartPos, cursorEndPos);

								if(voxelSymmetryX) {
									cursorStartPos = new Vector3Int(symGblVoxelSymOrigin.x - symLocDragStartPos.x, symGblVoxelSymOrigin.y - symLocDragStartPos.y, symStartPos.z);
									cursorEndPos = new Vector3Int(symGblVoxelSymOrigin.x - symLocDragEndPos.x, symGblVoxelSymOrigin.y - symLocDragEndPos.y, symEndPos.z);
									drawVoxelCursor(cursorStartPos, cursorEndPos);
								}
							}

							if(voxelSymmetryZ) {
								cursorStartPos = new Vector3Int(symStartPos.x, symStartPos.y, symGblVoxelSymOrigin.z - symLocDragStartPos.z);
								cursorEndPos = new Vector3Int(symEndPos.x, symEndPos.y, symGblVoxelSymOrigin.z - symLocDragEndPos.z);
								drawVoxelCursor(cursorStartPos, cursorEndPos);

								if(voxelSymmetryX) {
									cursorStartPos = new Vector3Int(symGblVoxelSymOrigin.x - symLocDragStartPos.x, symStartPos.y, symGblVoxelSymOrigin.z - symLocDragStartPos.z);
									cursorEndPos = new Vector3Int(symGblVoxelSymOrigin.x - symLocDragEndPos.x, symEndPos.y, symGblVoxelSymOrigin.z - symLocDragEndPos.z);
									drawVoxelCursor(cursorStartPos, cursorEndPos);
								}
								if(voxelSymmetryY) {
									cursorStartPos = new Vector3Int(symStartPos.x, symGblVoxelSymOrigin.y - symLocDragStartPos.y, symGblVoxelSymOrigin.z - symLocDragStartPos.z);
									cursorEndPos = new Vector3Int(symEndPos.x, symGblVoxelSymOrigin.y - symLocDragEndPos.y, symGblVoxelSymOrigin.z - symLocDragEndPos.z);
									drawVoxelCursor(cursorStartPos, cursorEndPos);

									if(voxelSymmetryX) {
										cursorStartPos = new Vector3Int(symGblVoxelSymOrigin.x - symLocDragStartPos.x, symGblVoxelSymOrigin.y - symLocDragStartPos.y, symGblVoxelSymOrigin.z - symLocDragStartPos.z);
										cursorEndPos = new Vector3Int(symGblVoxelSymOrigin.x - symLocDragEndPos.x, symGblVoxelSymOrigin.y - symLocDragEndPos.y, symGblVoxelSymOrigin.z - symLocDragEndPos.z);
										drawVoxelCursor(cursorStartPos, cursorEndPos);
									}
								}
							}
							#endregion
						}
						#endregion
					}
					else if(Input.GetMouseButtonUp(0) && dragging) {
						// Releasing while the ray misses every voxel ends the drag without
						// applying anything.
						dragging = false;
					}
				}
				else {
					// A world-space UI panel under the cursor cancels the drag, so a box cannot be
					// completed through a panel.
					dragging = false;
				}
			}

			// Marker gizmos are drawn only while a project is loaded and no popup is shown.
			if(itemProject != null) {
				if(!popupActive) {
					// Draw gizmos for special voxels
					if(itemProject.voxelDictionaries.ContainsKey(bones[curBoneIndex].name)) {
						// Copies the current layer's voxels into a list for indexed iteration.
						List<VoxelData> voxelDatas = new List<VoxelData>(itemProject.voxelDictionaries[bones[curBoneIndex].name][curLayerIndex].Values);

						Quaternion rot;
						Vector3 scale;
						Matrix4x4 trs;

						// Joint visual
						if(curTool == Tool.Joint) {
							// Each voxel on the selected joint gets three thin cubes. Each cube is
							// 1.5 long on one axis and 0.5 on the others, and together they form a
							// cross centred in the voxel.
							for(int i = 0; i < voxelDatas.Count; i++) {
								if(voxelDatas[i].jointIndex == curJointIndex) {
									for(int axis = 0; axis < 3; axis++) {
										Vector3 pos = voxelDatas[i].pos + Vector3.one * 0.5f; // Offset for cube center

										rot = Quaternion.identity;

										scale = new Vector3(
											(axis == 0 ? 1.5f : 0.5f),
											(axis == 1 ? 1.5f : 0.5f),
											(axis == 2 ? 1.5f : 0.5f));

										trs = Matrix4x4.TRS(pos, rot, scale);

										// Drawn on layer 0 for this frame only, so the markers
										// have to be redrawn every Update.
										Graphics.DrawMesh(jointCubeMesh, trs, jointCubeMat, 0);
									}
								}
							}
						}
						// Robe visual
						else if(curTool == Tool.Robe) {
							// Same cross marker, applied to voxels flagged as robe.
							for(int i = 0; i < voxelDatas.Count; i++) {
								if(voxelDatas[i].isRobe) {
									for(int axis = 0; axis < 3; axis++) {
										Vector3 pos = voxelDatas[i].pos + Vector3.one * 0.5f; // Offset for cube center

										rot = Quaternion.identity;

										scale = new Vector3(
											(axis == 0 ? 1.5f : 0.5f),
											(axis == 1 ? 1.5f : 0.5f),
											(axis == 2 ? 1.5f : 0.5f));

										trs = Matrix4x4.TRS(pos, rot, scale);

										Graphics.DrawMesh(jointCubeMesh, trs, jointCubeMat, 0);
									}
								}
							}
						}
						else if(curTool == Tool.EditPermission) {
							// Same cross marker, applied to voxels whose edit permission is
							// paint-only.
							for(int i = 0; i < voxelDatas.Count; i++) {
								if(voxelDatas[i].editPermissions == VoxelData.EditPermissions.PaintOnly) {
									for(int axis = 0; axis < 3; axis++) {
										Vector3 pos = voxelDatas[i].pos + Vector3.one * 0.5f; // Offset for cube center

										rot = Quaternion.identity;

										scale = new Vector3(
											(axis == 0 ? 1.5f : 0.5f),
											(axis == 1 ? 1.5f : 0.5f),
											(axis == 2 ? 1.5f : 0.5f));

										trs = Matrix4x4.TRS(pos, rot, scale);

										Graphics.DrawMesh(jointCubeMesh, trs, jointCubeMat, 0);
									}
								}
							}
						}
					}
				}
			}
			#endregion
		}
		else {
			// Leaving edit mode cancels any drag in progress and hides the cursor, so no stale
			// highlight remains.
			dragging = false;
			voxelCursor.gameObject.SetActive(false);
		}

		#region Projectile Display
		// This runs whether or not editing is active, as long as a panel is current.
		if(currentPanelTransform != null) {
			if(currentPanelTransform.name == "Projectile") {
				// The Projectile panel requires the loaded project to be a WeaponProject; any
				// other type makes this cast throw.
				WeaponProject weaponProject = (WeaponProject)itemProject;

				if(weaponProject.isRanged) {
					// Draws the "projectile bounds"
					// Handle A/B join together to determine the bound area
					Vector3 handleAPos = transform.Find("HandleA").position;
					Vector3 handleBPos = transform.Find("HandleB").position;

					// The box is drawn only when the handles differ on all three axes, so a flat
					// or zero-size box is skipped.
					if(handleAPos.x != handleBPos.x && handleAPos.y != handleBPos.y && handleAPos.z != handleBPos.z) {
						// Min and max per axis make the box independent of which handle is on
						// which side.
						Vector3 startPos = new Vector3(Mathf.Min(handleAPos.x, handleBPos.x), Mathf.Min(handleAPos.y, handleBPos.y), Mathf.Min(handleAPos.z, handleBPos.z));
						Vector3 endPos = new Vector3(Mathf.Max(handleAPos.x, handleBPos.x), Mathf.Max(handleAPos.y, handleBPos.y), Mathf.Max(handleAPos.z, handleBPos.z));

						// The end is pulled back by one on each axis, matching the drag highlight,
						// which passes its last included cell as the end. For example, handles at
						// x 0 and 4 give a start of 0 and an end of 3.
						drawVoxelCursor(startPos, endPos - Vector3.one);
					}
					
					// Draws the projectile bounds and firing direction
					Vector3 projectileColliderCenter = (weaponProject.projectileColliderStartPos + weaponProject.projectileColliderEndPos) / 2f;
					Vector3 projectileColliderSize = new Vector3(Mathf.Abs(weaponProject.projectileColliderEndPos.x - weaponProject.projectileColliderStartPos.x), Mathf.Abs(weaponProject.projectileColliderEndPos.y - weaponProject.projectileColliderStartPos.y), Mathf.Abs(weaponProject.projectileColliderEndPos.z - weaponProject.projectileColliderStartPos.z));
					Bounds projectileCollider = new Bounds(projectileColliderCenter, projectileColliderSize);
					// Clamping a point 100 units along the firing direction onto the box finds the
					// box surface on that side; the marker is then pushed 4 units further. For
					// example, box (0,0,0)-(2,2,2) with direction (0,0,1): the far point is
					// (1,1,101), it clamps to (1,1,2), and the marker sits at (1,1,6).
					Vector3 projectileCursorPos = projectileCollider.ClosestPoint(projectileColliderCenter + weaponProject.firingDirection * 100f) + weaponProject.firingDirection * 4f;

					// The cube's local z axis is aligned with the firing direction and stretched
					// to 4, so it reads as a bar pointing the way projectiles fly. It is drawn on
					// the WorldUI layer.
					Quaternion rot = Quaternion.LookRotation(weaponProject.firingDirection, Vector3.up);
					Vector3 scale = new Vector3(1f, 1f, 4f);
					Matrix4x4 trs = Matrix4x4.TRS(projectileCursorPos, rot, scale);

					Graphics.DrawMesh(jointCubeMesh, trs, jointCubeMat, LayerMask.NameToLayer("WorldUI"));
				}
			}
		}
		#endregion

		#region Camera Controls

		// Right mouse orbits the pivot. Horizontal movement yaws, and vertical movement pitches
		// through Vector3.left, so moving up lowers the x angle. Pitch is clamped to ±90 so the
		// view cannot flip over the top.
		if(Input.GetMouseButton(1)) {
			Vector3 mouseOffset = Input.mousePosition - lastCursorPos;

			rotOffset = (Vector3.up * mouseOffset.x * rotSpeed) + (Vector3.left * mouseOffset.y * rotSpeed);

			curPivotRot += rotOffset;
			curPivotRot.x = Mathf.Clamp(curPivotRot.x, -90f, 90f);
			// The modulo keeps the stored yaw within (-360, 360), so repeated spinning does not
			// grow it without limit.
			curPivotRot.y %= 360f;
			camPivot.eulerAngles = curPivotRot;
		}

		// Middle mouse pans along the camera's right and up directions. Subtracting the offset
		// makes the scene follow the cursor.
		if(Input.GetMouseButton(2)) {
			Vector3 mouseOffset = Input.mousePosition - lastCursorPos;

			curPivotPos -= cam.transform.right * mouseOffset.x * panSpeed;
			curPivotPos -= cam.transform.up * mouseOffset.y * panSpeed;
			camPivot.transform.localPosition = curPivotPos;
		}

		if(Input.mouseScrollDelta.y != 0 && !pointerOverUI) {
			// The zoom step is scaled by frame time, so the same scroll gives a smaller change at
			// high frame rates.
			curCamZoom += Input.mouseScrollDelta.y * scrollSpeed * Time.deltaTime;

			// With this argument order maxZoom is the lower limit and minZoom the upper limit of
			// the camera's local z.
			curCamZoom = Mathf.Clamp(curCamZoom, maxZoom, minZoom);
			Vector3 temp = cam.transform.localPosition;
			temp.z = curCamZoom;
			cam.transform.localPosition = temp;
		}

		// Stored after all camera handling, so the orbit and pan deltas on the next frame measure
		// only that frame's movement.
		lastCursorPos = Input.mousePosition;

		#endregion
	}


	// Non-Critical Methods
	public static void InitializeDirectory() {
		// The add-on root is an Addons folder one level above the application's data folder. It is
		// kept in a static field that the listing methods check for null.
		directoryCustom = Application.dataPath + "/../Addons/";


		// CreateDirectory does nothing for folders that already exist, so calling this again is
		// harmless. It creates Armor and Weapon folders under both Human and Dragon.
		Directory.CreateDirectory(directoryCustom);
		Directory.CreateDirectory(directoryCustom + "Human/");
		Directory.CreateDirectory(directoryCustom + "Human/Armor");
		Directory.CreateDirectory(directoryCustom + "Human/Weapon");
		Directory.CreateDirectory(directoryCustom + "Dragon/");
		Directory.CreateDirectory(directoryCustom + "Dragon/Armor");
		Directory.CreateDirectory(directoryCustom + "Dragon/Weapon");
	}

	// Retrieve array of file names(Without Extensions) that exist in a certain directory
	public static string[] GetItemFileNames(Armature armature, ItemType itemType, bool officialItems) {
		// Initializes the directory lazily, so listing works even if nothing has set up the
		// folders yet.
		if(directoryCustom == null)
			InitializeDirectory();

		List<string> fileNamesWithoutExtension = new List<string>();

		// Item files use a different extension per item type, and project files add a trailing p.
		string extentionToSearch = itemType == ItemType.Armor ? "fh2a" : "fh2w";

		// The folder is built from the enum names, so Armature and ItemType value names must match
		// the folder names created in InitializeDirectory. A folder that does not exist makes
		// GetFiles throw.
		string directory = directoryCustom + armature + "/" + itemType + "/";

		// GetFiles returns full paths of the matching files; an empty folder gives an empty array.
		fileNamesWithoutExtension.AddRange(Directory.GetFiles(directory, "*." + extentionToSearch));

		for(int i = 0; i < fileNamesWithoutExtension.Count; i++) {
			// Replaces each path in place with its bare file name, so callers get names without
			// folder or extension.
			fileNamesWithoutExtension[i] = Path.GetFileNameWithoutExtension(fileNamesWithoutExtension[i]);
		}

		return fileNamesWithoutExtension.ToArray();
	}
	/// <summary>
	/// Same listing as GetItemFileNames, but for project files in the same folder.
	/// </summary>
	public static string[] GetItemProjectFileNames(Armature armature, ItemType itemType) {
		if(directoryCustom == null)
			InitializeDirectory();

		List<string> fileNamesWithoutExtension = new List<string>();

		// Project extensions add a trailing p to the item extensions, so item and project files in
		// one folder never match each other's pattern.
		string extentionToSearch = itemType == ItemType.Armor ? "fh2ap" : "fh2wp";

		string directory = directoryCustom + armature + "/" + itemType + "/";

		fileNamesWithoutExtension.AddRange(Directory.GetFiles(directory, "*." + extentionToSearch));

		for(int i = 0; i < fileNamesWithoutExtension.Count; i++) {
			fileNamesWithoutExtension[i] = Path.GetFileNameWithoutExtension(fileNamesWithoutExtension[i]);
		}

		return fileNamesWithoutExtension.ToArray();
	}
}
