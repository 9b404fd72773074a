/*
 * Builds a zoomable Unity UI family tree around one character: ancestors fan upward, descendants
 * fan downward, and spouses and siblings sit on the character's own row. Initialize clears the
 * previous view and then runs the same steps for each direction. RecurseBranchesCount builds
 * TreeNode trees from GameData family records. HandleRepeats and RemoveRemovableRepeats reorder
 * and merge the nodes of people reached by more than one path. RecurseCenterParentTree and
 * RecurseGetFinalPos turn relative offsets into x positions, and RecursePrintParentTree and
 * DrawUnresolvedRepeats instantiate portraits and line images. The two directions keep separate
 * node lists and repeat dictionaries, chosen by an isAncestorTree flag and recreated on every
 * Initialize; at the end the content container is resized and centered around everything drawn.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.UI;

public class FamilyTreeOverlay : MonoBehaviour
{
    public ScrollRect ScrollRect;
    public RectTransform Content;
    public GameObject VillagerPrefab;
    public Image Line;
    public Button[] CloseButtons;
    public SimpleContentZoom ContentZoom;
    /// <summary>
    /// Cleared at the start of every Update and set there only by the gamepad cursor test, so it
    /// names the portrait under the cursor for the current frame.
    /// </summary>
    public Character HoverCharacter;

    /// <summary>
    /// Padding used when measuring the content in Initialize; each element's reach is extended by
    /// it twice on every side.
    /// </summary>
    public float Margin = 100f;
    /// <summary>
    /// Every portrait drawn since the last Initialize; Update scans this list for the gamepad hover
    /// test.
    /// </summary>
    private List<VillagerPortrait> _portraits = new();
    /// <summary>
    /// Buttons that DrawNode gave a click listener, kept so Initialize can strip those listeners
    /// before destroying the old content.
    /// </summary>
    private List<Button> _allButtons = new List<Button>();

    /// <summary>
    /// One placement of a character in either layout; the same character gets several TreeNodes
    /// when reached by different paths, and a merged node keeps several sources.
    /// </summary>
    private class TreeNode{
        public Character myC;
        public float myLeftmostLeafPos;
        /// <summary>
        /// Width of the subtree: the x distance from its leftmost to its rightmost leaf column, 0
        /// for a leaf; sibling offsets are built by adding these widths plus horizontalSpacing.
        /// </summary>
        public float myRightmostLeafPos;
        public float myLeftmostBranchPos;
        public float myRightmostBranchPos;
        /// <summary>
        /// Centering shift set by RecurseCenterParentTree: the midpoint of the first and last owned
        /// branches, so the node sits over them.
        /// </summary>
        public float myPos;
        /// <summary>
        /// x offset relative to the accumulated offset of the owning node; on a root it shifts the
        /// whole tree.
        /// </summary>
        public float myOffset;
        /// <summary>
        /// Absolute x used for drawing and overlap tests; RecurseBranchesCount first stores the
        /// integer leaf column here until RecurseGetFinalPos overwrites it.
        /// </summary>
        public float myFinalPos;
        /// <summary>
        /// Distance from the root row, one generationGap per generation (260, 520, …); drawing
        /// multiplies it by +1 for ancestors and -1 for descendants.
        /// </summary>
        public float myGenPos;
        /// <summary>
        /// Next-generation nodes: parents in the ancestor tree, children in the descendant tree.
        /// After a merge a branch can be listed under several nodes, but only its first source
        /// positions it and recurses into it.
        /// </summary>
        public List<TreeNode> myBranches;
        /// <summary>
        /// Index 0 is the owner that lays this node out; RemoveCombinableNode appends the sources
        /// of the copy it absorbs.
        /// </summary>
        public List<TreeNode> mySources;
        /// <summary>
        /// Kept parallel to mySources: the x offset at which each source's connecting line meets
        /// this node.
        /// </summary>
        public List<float> mySourcesOffsets;
        /// <summary>
        /// Branch indices from the root to this node, e.g. {1, 0} is the first branch of the root's
        /// second branch; common ancestors are found by comparing these, and RecurseSetGen rewrites
        /// them when branches move.
        /// </summary>
        public int[] myPath; 

        /// <summary>
        /// Branches pinned to the first and last slot of myBranches, so that repeated copies in
        /// neighbouring subtrees face each other; null while nothing is pinned.
        /// </summary>
        public TreeNode lockLeft;
        public TreeNode lockRight;
        
        /// <summary>
        /// pos becomes the starting myOffset and genpos the row depth; a given child becomes the
        /// only source, with line offset 0, while roots start with empty source lists.
        /// </summary>
        public TreeNode(Character c, float pos, float genpos, int[] pathToMe, TreeNode myChild){
            myC = c;
            myLeftmostLeafPos = 0;
            myRightmostLeafPos = 0;
            myLeftmostBranchPos = 0;
            myRightmostBranchPos = 0;
            myPos = 0;
            myOffset = pos;
            myGenPos = genpos;
            myFinalPos = 0;
            lockLeft = lockRight = null;
            myBranches = new List<TreeNode>();
            if(myChild != null){
                mySources = new List<TreeNode>{myChild};
                mySourcesOffsets = new List<float>{0f};
            }
            else{
                mySources = new List<TreeNode>();
                mySourcesOffsets = new List<float>();
            }
            myPath = pathToMe;
        } 
    }

    /// <summary>
    /// Vertical gap between generation rows; connector bars are drawn 130 from a row, half of this
    /// gap.
    /// </summary>
    public const float generationGap = 260f;
    public const float horizontalSpacing = 220f;
    /// <summary>
    /// Depth limit for both trees; with generationGap it caps myGenPos at 4 × 260 = 1040, the
    /// cutoff beyond which RecurseChangeGenpos prunes nodes.
    /// </summary>
    public const int maxParentGenerations = 4;
    /// <summary>
    /// Horizontal gap between the line endpoints of different source groups when a split node is
    /// merged.
    /// </summary>
    public const float splitGap = 15f;
    /// <summary>
    /// x shift for the thin detour lines of unmerged repeats, so they do not sit on the main
    /// vertical lines.
    /// </summary>
    public const float repeatOffset = 10f;
    /// <summary>
    /// Both roots hold the selected character, whose portrait is drawn on its own, so the printers
    /// skip them.
    /// </summary>
    private TreeNode baseParentNode;
    private TreeNode baseChildNode;
    /// <summary>
    /// Flat lists of every live node, roots included; overlap checks scan them, and merging and
    /// pruning remove nodes from them.
    /// </summary>
    private List<TreeNode> allAncestorNodes;
    private List<TreeNode> allDescendantNodes;
    public const bool drawSpouseInset = true;

    // CONFIGURATION OPTIONS
    public const bool sortForSpouseInset = true;
    public const bool buttonSpouseInset = true;
    public const bool expandRepeats = false;
    public const float rootScale = 1.15f;
    public const float spouseScale = 0.5f;
    /// <summary>
    /// Descendant-side spouse icons are drawn at spouseScale, up and to the right of their partner
    /// by these offsets, each further spouse another spouseSpacing to the right.
    /// </summary>
    public const float spouseOffsetX = 60f;
    public const float spouseOffsetY = 60f;
    public const float spouseSpacing = 30f;


    public const bool logTreeSort = false;
    public const bool logCombineNodes = false;
    public const bool logSpouse = false;
    public const bool logJustStart = false;
    public const bool addDebugJitter = false;

    /// <summary>
    /// Maps a character to every node that shows them; only the first node added is expanded
    /// further, later ones stay leaves. Lists holding more than one node are the repeats that the
    /// layout passes work on.
    /// </summary>
    private Dictionary<Character, List<TreeNode>> AncestorRepeatChecker;
    private Dictionary<Character, List<TreeNode>> DescendantRepeatChecker;
    /// <summary>
    /// Spouse pairs with both partners in the descendant tree, stored once whatever their order;
    /// HandleRepeats turns them into extra sorting rules.
    /// </summary>
    private List<Tuple<Character, Character>> SpouseChecker;

    /// <summary>
    /// Character the view is built around; clicks and interact presses on this same character are
    /// ignored.
    /// </summary>
    private Character _current;
    private bool _jiggle;
    /// <summary>
    /// Rebuilds the whole overlay around c. Order matters: repeat handling reads the provisional
    /// columns in myFinalPos, and merging reads real positions, so RecurseGetFinalPos runs once
    /// before removal and again after centering.
    /// </summary>
    internal void Initialize(Character c) {
        _portraits = new List<VillagerPortrait>();
        _current = c;
        AncestorRepeatChecker = new Dictionary<Character, List<TreeNode>>();
        DescendantRepeatChecker = new Dictionary<Character, List<TreeNode>>();
        SpouseChecker = new List<Tuple<Character, Character>>();

        // CLEAN UP THE LAST PAGE CONTENTS
        foreach (var b in _allButtons) b.onClick.RemoveAllListeners();
        _allButtons.Clear();
        var children = new List<GameObject>();
        foreach (Transform child in Content.transform) if (child.gameObject != ContentZoom.Cursor.gameObject) children.Add(child.gameObject);
        // DestroyImmediate takes the old children out of the hierarchy now, so the bounds loop
        // below sees only new content; the zoom cursor is kept.
        foreach (var child in children) DestroyImmediate(child);

        // Root portrait at the origin; the two tree roots below are bookkeeping only and are never
        // drawn.
        DrawNode(c, 0, 0, true, rootScale);//this draws only the root node
        baseParentNode = new TreeNode(c, 0, 0, new int[] { }, null);//this node stores the biological father tree
        baseChildNode = new TreeNode(c, 0, 0, new int[] { }, null);//this node stores the biological child tree
        allAncestorNodes = new List<TreeNode> { baseParentNode }; //this array stores a list of all nodes, in order to print everything eventually
        allDescendantNodes = new List<TreeNode> { baseChildNode }; //this array stores a list of all nodes, in order to print everything eventually

        // CHECK TO SEE IF FAMILY EXISTS, CENTER ROOT IF NO FAMILY FOUND
        int spousecount = 0;
        int siblingcount = 0;
        // A character with no family entry gets only the root portrait, which the bounds step
        // below centers.
        if (GameData.Instance.Family.ContainsKey(c)) {
            // CALCULATE THE NUMBER OF POTENTIAL BRANCHES TO RECURSIVELY TRAVERSE
            int count = 0;        
            // count is the running leaf column, starting at 0; the root's total width ends up in
            // myRightmostLeafPos.
            RecurseBranchesCount(maxParentGenerations, 0, baseParentNode, ref count);
            // An exception in repeat handling is logged and the tree is still centered and drawn
            // from whatever state it reached.
            try
            {
                // HANDLE ALL REPEATING NODES, CORRECT THEIR CHILDREN
                HandleRepeats(baseParentNode);

                // CALCULATE THE X OFFSET OF NODES AND THEIR CONCOMITANT LINE THICKNESSES
                RecurseGetFinalPos(baseParentNode);      

                // REMOVE NODES THAT HAVE TWO OR MORE ISSUES - HATING, ISOLATION, OR DISTANCE
                RemoveRemovableRepeats(baseParentNode);

            }        
            catch (Exception e) {
                Debug.Log($"Error in ancestor tree for {c.GivenName}\n");
                Debug.LogException(e, this);
            }
            // NOW CENTER THE PARENTING TREE
            var center = RecurseCenterParentTree(baseParentNode);
            baseParentNode.myOffset -= center;

            // RECURSIVELY CALCULATE ALL FINAL POSITIONS OF NODES IN PARENT TREE
            RecurseGetFinalPos(baseParentNode);

            // PRINT THE PARENTING TREE
            RecursePrintParentTree(baseParentNode, 0, true, true);

            // NOW DRAW REPEATING NODES FROM PARENT TREE
            DrawUnresolvedRepeats(0, true);


            // NOW DO THE DESCENDANT TREE
            count = 0;
            // The column counter is reset so descendant columns also start at 0; false selects the
            // Child relation and the descendant collections.
            RecurseBranchesCount(maxParentGenerations, 0, baseChildNode, ref count, false);
            try
            {
                HandleRepeats(baseChildNode, false);
                RecurseGetFinalPos(baseChildNode);      
                RemoveRemovableRepeats(baseChildNode, false);
            }        
            catch (Exception e) {
                Debug.Log($"Error in descendant tree for {c.GivenName}\n");
                Debug.LogException(e, this);
            }

            var center2 = RecurseCenterParentTree(baseChildNode);
            // Same centering as the ancestor tree, so the root also sits at x = 0 above its
            // children.
            baseChildNode.myOffset = -center2;

            RecurseGetFinalPos(baseChildNode);
            RecursePrintParentTree(baseChildNode, 0, false, true);
            DrawUnresolvedRepeats(0, false);

            // AND NOW THE SPOUSES
            foreach(var p in GameData.Instance.Family[c]){
                if(p.Item2 == "Spouse"){
                    spousecount ++;
                    DrawNode(p.Item1, horizontalSpacing * (spousecount + 1), 0, true);
                    DrawVerticalLine(horizontalSpacing * (spousecount + 1), 0, -130, 8, true);
                }
                else if(p.Item2 == "Sibling"){
                    siblingcount ++;
                    DrawNode(p.Item1, -1 * (horizontalSpacing * (siblingcount + 1)), 0, true);
                    DrawVerticalLine(-1 * (horizontalSpacing * (siblingcount + 1)), 0, 130, 8, true);
                }
            }
            if(spousecount > 0){
                // The root's own stub plus one bar reaching the outermost spouse joins all spouses
                // at once; the sibling block below does the same upward.
                DrawVerticalLine(0, 0, -130, 8, true);
                DrawHorizontalLine(0, horizontalSpacing * (spousecount + 1), -130, 8, true);
            }
            if(siblingcount > 0){
                DrawVerticalLine(0, 0, 130, 8, true);
                DrawHorizontalLine(0, -1 * (horizontalSpacing * (siblingcount + 1)), 130, 8, true);
            }
        }

        // Keeps the zoom cursor above everything just instantiated.
        ContentZoom.Cursor.transform.SetAsLastSibling();
        // Mark all parts, Determine max distance required
        List<Tuple<float, float, float, float, float, float>> bounds = new List<Tuple<float, float, float, float, float, float>>();
        // Starting extents, so the container is never smaller than 2609.4 by 1170.22, even for a
        // lone portrait.
        float minX = -1304.7f;
        float maxX = 1304.7f;
        float minY = -585.11f;
        float maxY = 585.11f;
        foreach(RectTransform child in ContentZoom.transform){
            if(child == ContentZoom.Cursor.rectTransform) continue;
            var corners = new Vector3[4];            
            // Only the width and height of this rect are used below, so its position shift does
            // not affect the result.
            Rect localRect = GetRectInParentSpace(child);
            float xMin = Single.MaxValue;
            float xMax = Single.MinValue;
            float yMin = Single.MaxValue;
            float yMax = Single.MinValue;
            xMin = Mathf.Min(xMin, localRect.xMin - Margin);
            xMax = Mathf.Max(xMax, localRect.xMax + Margin);
            yMin = Mathf.Min(yMin, localRect.yMin - Margin);
            yMax = Mathf.Max(yMax, localRect.yMax + Margin);     
            float width = (xMax - xMin)/2;
            float height = (yMax - yMin)/2;
            // A child reaches half its margined size plus another Margin from its anchored
            // position; e.g. a 200-wide rect with Margin 100 spans 400, half is 200, so it reaches
            // 300 to each side of its x.
            minX = Mathf.Min(child.anchoredPosition.x - width - Margin, minX);
            maxX = Mathf.Max(child.anchoredPosition.x + width + Margin, maxX);
            minY = Mathf.Min(child.anchoredPosition.y - height - Margin, minY);
            maxY = Mathf.Max(child.anchoredPosition.y + height + Margin, maxY);

            bounds.Add(new Tuple<float, float, float, float, float, float>(xMin, xMax, yMin, yMax, child.anchoredPosition.x, child.anchoredPosition.y));
        }
        var containerRect = (RectTransform)ContentZoom.transform;
        // Resize the container to the extents, then move each child by -center1 and the container
        // by +center1, so the content is centered in the container without moving on screen.
        containerRect.sizeDelta = new Vector2(maxX - minX, maxY - minY);
        var center1 = new Vector2((maxX + minX)/2, (maxY + minY)/2);
        foreach (RectTransform rt in containerRect) rt.anchoredPosition -= center1;
        containerRect.anchoredPosition = center1;
        containerRect.localPosition = new Vector3(containerRect.localPosition.x, containerRect.localPosition.y, 0);
        // Zoom-out floor: because the extents start at ±1304.7 and ±585.11, each ratio is at most
        // 0.5 and shrinks as the tree grows; MinZoom wins if it is larger.
        ContentZoom.ActualMinZoom = Mathf.Max(new float[] {ContentZoom.MinZoom, 1304.7f/(maxX - minX), 585.11f/(maxY - minY)});
        ContentZoom.transform.localScale = Vector3.one;
        // For symmetric extents center1 is zero and the scroll starts at (0.5, 0.5); otherwise it
        // moves by twice the center's fraction of the container size.
        ScrollRect.normalizedPosition = Vector2.one*0.5f - new Vector2(center1.x/(maxX - minX), center1.y/(maxY - minY))*2f;
        GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
    }

    /// <summary>
    /// Moves rT's pivot-relative rect by offsetMin plus pivot × size, and, when this overlay's
    /// parent has a RectTransform, by rT's anchorMin × that parent's size.
    /// </summary>
    internal Rect GetRectInParentSpace(RectTransform rT) {
        var localRect = rT.rect;
        Vector2 offset = rT.offsetMin + Vector2.Scale(rT.pivot, localRect.size);
        if(transform.parent) {
            var pu = transform.parent.GetComponent<RectTransform>();
            if(pu) offset += Vector2.Scale(rT.anchorMin, pu.rect.size);
        }
        localRect.x += offset.x;
        localRect.y += offset.y;    
        return localRect;
    }
    private void Start()
    {
        // Wired once here rather than in Initialize, so repeated rebuilds do not stack listeners
        // on the close buttons.
        foreach (var b in CloseButtons) b.onClick.AddListener(GameData.Instance.CloseFamilyTreeOverlay);
    }

    /// <summary>
    /// With a gamepad, hit-tests a fixed point inside the zoom cursor against every portrait's
    /// world-space box; with either input, interact on the hovered character rebuilds the view.
    /// </summary>
    void Update() {
        HoverCharacter = null;
        if(GameInputManager.GamepadActive){
            var corners = new Vector3[4];
            ContentZoom.Cursor.rectTransform.GetWorldCorners(corners);
            var cursorpos = corners[0];
            float minX = float.MaxValue;
            float maxX = float.MinValue;
            float minY = float.MaxValue;
            float maxY = float.MinValue;
            foreach(Vector3 corner in corners){
                minX = Math.Min(minX, corner.x);
                maxX = Math.Max(maxX, corner.x);
                minY = Math.Min(minY, corner.y);
                maxY = Math.Max(maxY, corner.y);
            }
            // The test point is 75/256 of the cursor box's width from its left edge and 219/256 of
            // its height from its bottom edge.
            cursorpos = new Vector3(((maxX)*75/256) + ((minX)*181/256), (minY)*37/256 + (maxY)*219/256);
            var portraitpos = new Vector3[4];

            // Portraits are tested in draw order and later matches overwrite earlier ones, so the
            // last drawn portrait containing the point wins.
            foreach(var p in _portraits){
                p.GetComponent<RectTransform>().GetWorldCorners(portraitpos);
                float pminX = float.MaxValue;
                float pmaxX = float.MinValue;
                float pminY = float.MaxValue;
                float pmaxY = float.MinValue;
                foreach(Vector3 corner in portraitpos){
                    pminX = Math.Min(pminX, corner.x);
                    pmaxX = Math.Max(pmaxX, corner.x);
                    pminY = Math.Min(pminY, corner.y);
                    pmaxY = Math.Max(pmaxY, corner.y);
                }
                if(cursorpos.x >= pminX && cursorpos.x <= pmaxX && cursorpos.y >= pminY && cursorpos.y <= pmaxY){
                    HoverCharacter = p.Character;
                }
            }
        }

        // Same rule as the portrait buttons: only characters other than the current one that are
        // in MeetCharacters can become the new center; ClearInteract consumes the press.
        if(HoverCharacter != null && GameInputManager.InteractPressed && HoverCharacter != _current && GameData.Instance.CurrentSimulation.MeetCharacters.Contains(HoverCharacter)){
            Initialize(HoverCharacter);
            GameInputManager.Instance.ClearInteract();
        } 
    }
    
    private void Close() {
        GameData.Instance.CloseFamilyTreeOverlay();
    }

    /// <summary>
    /// Depth-first builds the branches of node, using rightmost as a shared leaf-column counter.
    /// Example: a root with two parents who have no recorded parents starts at 0; A gets offset 0,
    /// the column moves to 1, B gets offset 220, the column moves to 2, the final decrement leaves
    /// 1, so the root's width is 220 and the method returns 2.
    /// </summary>
    private int RecurseBranchesCount(int generationsLeft, int actualGeneration, TreeNode node, ref int rightmost, bool isAncestorTree = true){
        
        Character c = node.myC;

        List<TreeNode> allNodes = isAncestorTree ? allAncestorNodes : allDescendantNodes;
        Dictionary<Character, List<TreeNode>> repeatChecker = isAncestorTree ? AncestorRepeatChecker : DescendantRepeatChecker;

        int localbranchcount = 0;
        int localgenboundarydeletioncount = 0;
        // Columns from leftmost to rightmost belong to this node's subtree; offsets and width are
        // measured from here.
        int leftmost = rightmost;

        if(generationsLeft > 0){
            // Ancestors follow the "Parent" relation and descendants follow "Child"; every
            // relative reached must itself have a Family entry.
            var nonspouseparents = GameData.Instance.Family[c].Where(kvp => kvp.Item2 == (isAncestorTree ? "Parent" : "Child"));
            for(int i = 0; i < nonspouseparents.Count(); i ++){
                var item = nonspouseparents.ElementAt(i);

                localbranchcount ++;
                localgenboundarydeletioncount ++;
                // The branch's path is the parent's path plus its index in this relative list.
                int[] workingpath = new int[node.myPath.Length + 1];
                Array.Copy(node.myPath, workingpath, node.myPath.Length);
                workingpath[node.myPath.Length] = i;
                // Offset is the number of columns already used in this subtree times the spacing,
                // i.e. where the branch's first leaf column sits relative to this node's first
                // one.
                TreeNode thisBranch = new TreeNode(item.Item1, (rightmost - leftmost) * horizontalSpacing, generationGap * (actualGeneration + 1), workingpath, node);
                // Column index kept provisionally in myFinalPos.
                thisBranch.myFinalPos = rightmost;
                node.myBranches.Add(thisBranch);
                if(!isAncestorTree){
                    // Records a spouse pair only when the spouse has already been placed in the
                    // descendant tree and the pair is not stored in either order.
                    foreach(var spouse in GameData.Instance.Family[thisBranch.myC].Where(kvp => kvp.Item2 == "Spouse")){
                        if(DescendantRepeatChecker.ContainsKey(spouse.Item1) && !SpouseChecker.Any(m => (m.Item1 == spouse.Item1 && m.Item2 == thisBranch.myC) || (m.Item2 == spouse.Item1 && m.Item1 == thisBranch.myC))){
                            SpouseChecker.Add(new Tuple<Character, Character>(spouse.Item1, thisBranch.myC));
                        }

                    }
                }

                allNodes.Add(thisBranch);
                // Split off behavior if the repeat checker already contains the character
                if(repeatChecker.ContainsKey(item.Item1))
                    repeatChecker[item.Item1].Add(thisBranch);
                else{
                    repeatChecker.Add(item.Item1, new List<TreeNode>{thisBranch});
                    localbranchcount += RecurseBranchesCount(generationsLeft - 1, actualGeneration + 1, thisBranch, ref rightmost, isAncestorTree);
                }
                // Every branch takes at least one column.
                rightmost++;
            }
        }
        // Undo the last increment so the counter names the last used column rather than the next
        // free one; a node without branches keeps width 0.
        if(localgenboundarydeletioncount > 0){ //there was at least one in the generation
            rightmost --;
        }
        node.myRightmostLeafPos = ((rightmost - leftmost) * horizontalSpacing);
        // Counts every branch node created in this subtree, repeats included.
        return localbranchcount;
    }


    /// <summary>
    /// Prepares repeated characters for merging. It first moves every copy down to the deepest row
    /// any copy of that character occupies, then builds adjacency rules at each pair's common
    /// ancestor and reorders branches through RecurseApplySortingRules.
    /// </summary>
    private void HandleRepeats(TreeNode node, bool isAncestorTree = true){
        Dictionary<Character, List<TreeNode>> repeatChecker = isAncestorTree ? AncestorRepeatChecker : DescendantRepeatChecker;
        List<TreeNode> allNodes = isAncestorTree ? allAncestorNodes : allDescendantNodes;
        TreeNode baseNode = isAncestorTree ? baseParentNode : baseChildNode;

        int size = allNodes.Count();

        // First we need a full scan of repeats, are they by genpos or not
        int shouldBeInRepeats = 0;
        foreach(KeyValuePair<Character, List<TreeNode>> kvp in repeatChecker){
            if(kvp.Value.Count() > 1){ //There is a repeat!
                shouldBeInRepeats ++;

                // Copies are aligned to the deepest row, e.g. copies at 260 and 520 both end at
                // 520.
                float maxgenpos = kvp.Value.Max(r => r.myGenPos);
                foreach(TreeNode copy in kvp.Value){
                    if(copy.myGenPos < maxgenpos){
                        float workingPosition = copy.myRightmostLeafPos;
                        // The subtree moves down and anything pushed past four generations is
                        // pruned; the count returned adds to the running total.
                        shouldBeInRepeats += RecurseChangeGenpos(copy, maxgenpos - copy.myGenPos, isAncestorTree);
                        if(shouldBeInRepeats > 0){
                            // Positive when pruning made the copy's subtree narrower than before.
                            float difference = workingPosition - copy.myRightmostLeafPos;
                            if(difference > 0){ //We should apply the fix
                                // Walks down the copy's path and, at each level, moves every
                                // sibling right of the path left by the lost width to close the
                                // gap; for path {0, 1}, the root's branches from index 1 shift,
                                // then branch 0's branches from index 2.
                                var workingNode = baseNode;
                                for(var i = 0; i < copy.myPath.Length; i++){
                                    for(int j = copy.myPath[i] + 1; j < workingNode.myBranches.Count(); j++){
                                        workingNode.myBranches[j].myOffset -= difference;
                                    }
                                    workingNode = workingNode.myBranches[copy.myPath[i]];
                                }
                            }
                        }

                    }
                }
            }
        }

        // No character appears twice, so the branch order from RecurseBranchesCount stands.
        if(shouldBeInRepeats == 0) return;

        List<TreeNode> allLowestCommonNode = new List<TreeNode>();
        foreach(KeyValuePair<Character, List<TreeNode>> kvp in repeatChecker){
            if(kvp.Value.Count() > 1){                
                // After this sort, index 0 is the copy with the shortest path, ties broken by
                // leftmost path, and the characters themselves are then processed in the same
                // order.
                kvp.Value.Sort((first,second) => prioritizeDupes(first, second));
                allLowestCommonNode.Add(kvp.Value[0]);
            }
        }
        allLowestCommonNode.Sort((first,second) => prioritizeDupes(first, second));

        var SortingRules = new Dictionary<TreeNode, Dictionary<TreeNode, List<TreeNode>>>();
        var LoopsFromRoot = new Dictionary<TreeNode, List<Tuple<TreeNode, TreeNode>>>();
        
        foreach(TreeNode nodelookup in allLowestCommonNode){
            // Looks up the entry of this character; the comparer keeps it consistent with the
            // dictionary's own key matching.
            var repeatEntry = repeatChecker.First(p => repeatChecker.Comparer.Equals(p.Key, nodelookup.myC));
            if(repeatEntry.Value.Count() > 1){
                // Each unordered pair of copies yields one rule at the branches where their paths
                // part.
                for(int i = 0; i < (repeatEntry.Value.Count()) - 1; i++){
                    for(int j = i + 1; j < repeatChecker[repeatEntry.Value[i].myC].Count(); j++){
                        CreateRuleForEntries(repeatEntry.Value[i], repeatEntry.Value[j], baseNode, SortingRules, LoopsFromRoot);
                    }
                }
                // In the descendant tree, partners who both appear also get rules so they can be
                // placed side by side; these run for every repeated character, and the rule lists
                // skip pairs already present.
                if(!isAncestorTree){ //the issue exists only in the case of divergent / isolated searches in the Descendant Tree
                    foreach(var spouse in SpouseChecker){
                        var item1list = repeatChecker[spouse.Item1];
                        var item2list = repeatChecker[spouse.Item2];
                        foreach(TreeNode item1Node in item1list){
                            foreach(TreeNode item2Node in item2list){
                                CreateRuleForEntries(item1Node, item2Node, baseNode, SortingRules, LoopsFromRoot, true);
                            }
                        }
                    }



                }
            }
        }

        // Sorting starts at the root with an empty path so that paths can be rebuilt level by
        // level.
        RecurseApplySortingRules(baseNode, SortingRules, LoopsFromRoot, new int[]{});
    }

    /// <summary>
    /// Records that two nodes should be placed next to each other. The walk goes down while both
    /// paths agree, finds their lowest common ancestor and the two branches of it that lead to each
    /// node, and marks those branches as adjacent in both directions. LoopsFromRoot keeps which
    /// pair, the nodes or their sources, later gets pinned toward each other.
    /// </summary>
    private static void CreateRuleForEntries(TreeNode entry1, TreeNode entry2, TreeNode baseNode, Dictionary<TreeNode, Dictionary<TreeNode, List<TreeNode>>> SortingRules, Dictionary<TreeNode, List<Tuple<TreeNode, TreeNode>>> LoopsFromRoot, bool isSpouseCheck = false){
                            List<Character> entry1sources = entry1.mySources[0].myBranches.Select(a => a.myC).ToList();
                            List<Character> entry2sources = entry2.mySources[0].myBranches.Select(a => a.myC).ToList();
                            
                            //  Okay, here's the thing - we need to take the two sources, figure out the offsets between them, and analyze for being out of order
                            //  Then we need to make sure the rule goes in the right order
                            int i = 0;
                            TreeNode nodelookup = baseNode;
                            // The paths must part at an index inside both of them; otherwise
                            // indexing throws, and the caller's try block logs it.
                            while((entry1.myPath[i] == entry2.myPath[i])){
                                nodelookup = nodelookup.myBranches[entry1.myPath[i]];
                                i++;
                            }
                            if(!LoopsFromRoot.ContainsKey(nodelookup)) LoopsFromRoot.Add(nodelookup, new List<Tuple<TreeNode, TreeNode>>());

                            // If either node hangs directly from the common ancestor, either
                            // source has a single branch, or the two sources share exactly one
                            // character, the nodes themselves are pinned.
                            if(entry1.mySources[0] == nodelookup || entry2.mySources[0] == nodelookup || entry1sources.Count() == 1 || entry2sources.Count() == 1 || entry1sources.Intersect(entry2sources).Count() == 1){
                                LoopsFromRoot[nodelookup].Add(new Tuple<TreeNode, TreeNode>(entry1, entry2));
                            }
                            else{
                                var actuallyDivergent = true;
                                // The sources count as the same couple only when both branch lists
                                // name the same characters, checked by equal count and every
                                // character of the first being in the second.
                                if(entry1.mySources[0].myBranches.Count() != entry2.mySources[0].myBranches.Count()) actuallyDivergent = false; //cannot contain the same set
                                else{
                                    for(int k = 0; (k < entry1.mySources[0].myBranches.Count()) && actuallyDivergent; k ++){
                                        if(!entry2.mySources[0].myBranches.Any(a => a.myC == entry1.mySources[0].myBranches[k].myC)) actuallyDivergent = false;
                                    }
                                }
                                if(actuallyDivergent){
                                    // For the same couple, the source nodes are pinned toward each
                                    // other instead of the repeated nodes.
                                    LoopsFromRoot[nodelookup].Add(new Tuple<TreeNode, TreeNode>(entry1.mySources[0], entry2.mySources[0]));

                                }
                                else{
                                    LoopsFromRoot[nodelookup].Add(new Tuple<TreeNode, TreeNode>(entry1, entry2));
                                }
                            }

                            // These are the common ancestor's branches at the first index where
                            // the paths differ.
                            TreeNode firstcopy = nodelookup.myBranches[entry1.myPath[i]];
                            TreeNode secondcopy = nodelookup.myBranches[entry2.myPath[i]];
                            if(!SortingRules.ContainsKey(nodelookup)) SortingRules.Add(nodelookup, new Dictionary<TreeNode, List<TreeNode>>());

                            // The rule is stored in both directions with no duplicates, so each
                            // branch lists every branch it should sit next to.
                            if(!SortingRules[nodelookup].ContainsKey(firstcopy)) SortingRules[nodelookup].Add(firstcopy, new List<TreeNode>{secondcopy});
                            else if(!SortingRules[nodelookup][firstcopy].Contains(secondcopy)) SortingRules[nodelookup][firstcopy].Add(secondcopy);

                            if(!SortingRules[nodelookup].ContainsKey(secondcopy)) SortingRules[nodelookup].Add(secondcopy, new List<TreeNode>{firstcopy});
                            else if(!SortingRules[nodelookup][secondcopy].Contains(firstcopy)) SortingRules[nodelookup][secondcopy].Add(firstcopy);
    }

    /// <summary>
    /// For each repeated character, walks copy pairs from the end of the list and merges a pair
    /// into one node with several sources when nothing unrelated sits between them on the same row.
    /// Positions are the myFinalPos values from the preceding RecurseGetFinalPos.
    /// </summary>
    private void RemoveRemovableRepeats(TreeNode node, bool isAncestorTree = true){

        Dictionary<Character, List<TreeNode>> repeatChecker = isAncestorTree ? AncestorRepeatChecker : DescendantRepeatChecker;
        List<TreeNode> allNodes = isAncestorTree ? allAncestorNodes : allDescendantNodes;


        TreeNode baseNode = isAncestorTree ? baseParentNode : baseChildNode;

        foreach(KeyValuePair<Character, List<TreeNode>> kvp in repeatChecker){
            if(kvp.Value.Count() > 1){
                bool removed = false;
                // Grows to every character hanging from any copy's source; in the shared-couple
                // case, nodes from this set between the copies do not block a merge.
                var fullUnion = kvp.Value[0].mySources[0].myBranches.Select(a => a.myC).ToList();

                // Pairs are visited from the end so merges, which shrink the list, do not move the
                // pairs still to come.
                for(int i = kvp.Value.Count() - 2; i >= 0; i--){
                    var firstcopy = kvp.Value[i];
                    var firstcopylist = firstcopy.mySources[0].myBranches.Select(a => a.myC).ToList();
                    for(int j = kvp.Value.Count() - 1; j > i; j--){
                        var secondcopy = kvp.Value[j];

                        var secondcopylist = secondcopy.mySources[0].myBranches.Select(a => a.myC).ToList();
                        fullUnion = fullUnion.Union(secondcopylist).ToList();
                        

                        // Single-source or one-shared-character pairs merge only with nothing at
                        // all between them on their row.
                        if(firstcopylist.Count() == 1 || secondcopylist.Count() == 1 || firstcopylist.Intersect(secondcopylist).Count() == 1){
                            var conflictingnode = allNodes.Where(p => p.myGenPos == firstcopy.myGenPos && p.myC != firstcopy.myC && p.myFinalPos > Math.Min(firstcopy.myFinalPos, secondcopy.myFinalPos) && p.myFinalPos < Math.Max(firstcopy.myFinalPos, secondcopy.myFinalPos)).FirstOrDefault();

                            if(conflictingnode == null){
                                // The line endpoints are spread apart when either side has more
                                // than one branch, so the different source groups stay distinct.
                                bool split = (firstcopylist.Count() > 1 || secondcopylist.Count() > 1);
                                removed = RemoveCombinableNode(allNodes, kvp, firstcopy, secondcopy, i, j, split);
                            }
                        }
                        else{
                            // When the sources share more than one character, nodes between the
                            // copies block the merge only if they are neither in that intersection
                            // nor in fullUnion.
                            var things = allNodes.Where(p => p.myGenPos == firstcopy.myGenPos && p.myC != firstcopy.myC && p.myFinalPos > Math.Min(firstcopy.myFinalPos, secondcopy.myFinalPos) && p.myFinalPos < Math.Max(firstcopy.myFinalPos, secondcopy.myFinalPos));
                            var count = things.Count();
                            var badpeople = things.Where(a => !firstcopylist.Intersect(secondcopylist).Contains(a.myC));
                            var otherbadpeople = badpeople.Where(a => !fullUnion.Contains(a.myC));
                            var numberofrealbadpeople = otherbadpeople.Count();
                            if(numberofrealbadpeople <= 0){
                                bool split = false;
                                removed = RemoveCombinableNode(allNodes, kvp, firstcopy, secondcopy, i, j, split);
                            }
                        }
                        // A swap put the surviving node at index i, so firstcopy is reloaded
                        // before the next comparison.
                        if(removed){
                            firstcopy = kvp.Value[i];
                            firstcopylist = firstcopy.mySources[0].myBranches.Select(a => a.myC).ToList();
                            removed = false;
                        }                                
                    }
                }
            }
        }
    }

    /// <summary>
    /// Keeps one copy, relinks every source of the other copy to it, recomputes widths up each
    /// source chain and merges the line offsets. The node with branches is kept because it is the
    /// expanded copy; the return value is true only when that forced a swap of the two list slots.
    /// </summary>
    private bool RemoveCombinableNode(List<TreeNode> allNodes, KeyValuePair<Character, List<TreeNode>> entry, TreeNode firstcopy, TreeNode secondcopy, int ii, int jj, bool split){
        bool retVal = false;
        var workingfirstpath = firstcopy;
        var workingsecondpath = secondcopy;

        if(secondcopy.myBranches.Count() > 0 ) { //Second is a deeper node, so flip everything
            retVal = true;
            workingfirstpath = secondcopy;
            workingsecondpath = firstcopy;
            entry.Value[jj] = workingsecondpath;
            entry.Value[ii] = workingfirstpath;

        }

        foreach(var source in workingsecondpath.mySources){
            // The kept node takes the removed node's slot in each source's branch list.
            source.myBranches.Insert(source.myBranches.IndexOf(workingsecondpath), workingfirstpath);
            source.myBranches.Remove(workingsecondpath);

            // This block shifts the nodes that are to the right of workingfirstpath
            var workingRecurseNode = source;
            // Re-lays each node from the changed source up to the root through first sources.
            // Offsets start at -horizontalSpacing so the first owned branch lands at 0; two owned
            // leaf branches get offsets 0 and 220 and a width of 220.
            while(true){
                var moveamount = workingRecurseNode.myRightmostLeafPos;
                workingRecurseNode.myRightmostLeafPos = workingRecurseNode.myRightmostBranchPos = -1 * horizontalSpacing;//starts with logic for root node
                for(int j = 0; j < workingRecurseNode.myBranches.Count(); j++){
                    // Only branches this node owns are laid out; merged branches owned elsewhere
                    // take no space here.
                    if(workingRecurseNode.myBranches[j].mySources.IndexOf(workingRecurseNode) == 0){
                        var wasdistance = workingRecurseNode.myBranches[j].myOffset;
                        workingRecurseNode.myBranches[j].myOffset = workingRecurseNode.myRightmostLeafPos + horizontalSpacing;
                        workingRecurseNode.myRightmostBranchPos = workingRecurseNode.myBranches[j].myOffset;
                        workingRecurseNode.myRightmostLeafPos = workingRecurseNode.myBranches[j].myOffset + workingRecurseNode.myBranches[j].myRightmostLeafPos;
                    }
                }
                
                // With no owned branches the total stays at -horizontalSpacing, so it is reset to
                // a zero width.
                if(workingRecurseNode.myRightmostLeafPos < 0){
                    workingRecurseNode.myRightmostLeafPos = workingRecurseNode.myRightmostBranchPos = 0;
                }

                // The root has no sources, which ends the climb.
                if(workingRecurseNode.mySources.Count() <= 0)
                    break;
                
                workingRecurseNode = workingRecurseNode.mySources[0];
            }
        }

        workingfirstpath.mySources.AddRange(workingsecondpath.mySources);

        // Split case: the absorbed offsets are shifted splitGap past the kept ones on the side
        // where the absorbed copy stood, then all offsets are centered. E.g. {0} and {0}, absorbed
        // on the right: {0, 15}, midpoint 7.5, result {-7.5, 7.5}.
        if(split){
            if(workingsecondpath.myFinalPos > workingfirstpath.myFinalPos){
                var minleft = workingfirstpath.mySourcesOffsets.Max();
                var maxright = workingsecondpath.mySourcesOffsets.Min();
                for(int j = 0; j < workingsecondpath.mySourcesOffsets.Count; j++){
                    workingsecondpath.mySourcesOffsets[j] += minleft - maxright + splitGap;
                }
            }
            else{
                var minleft = workingsecondpath.mySourcesOffsets.Max();
                var maxright = workingfirstpath.mySourcesOffsets.Min();
                for(int j = 0; j < workingsecondpath.mySourcesOffsets.Count; j++){
                    workingsecondpath.mySourcesOffsets[j] += maxright - minleft - splitGap;
                }
            }
            workingfirstpath.mySourcesOffsets.AddRange(workingsecondpath.mySourcesOffsets);

            var midx = (workingfirstpath.mySourcesOffsets.Min() + workingfirstpath.mySourcesOffsets.Max())/2;
            for(int j = 0; j < workingfirstpath.mySourcesOffsets.Count; j++){
                workingfirstpath.mySourcesOffsets[j] -= midx;
            }
        }
        else{
            // Without a split, every source line meets the node at the same offsets it already
            // had.
            workingfirstpath.mySourcesOffsets.AddRange(workingsecondpath.mySourcesOffsets);
        }
        

        // The absorbed copy leaves both the node list and the repeat list, so later passes and
        // drawing skip it.
        allNodes.Remove(workingsecondpath);
        entry.Value.Remove(workingsecondpath);

        return retVal;
    }

    /// <summary>
    /// Debug text listing given names with " [ " after index p and " ] " before index q; p = -1
    /// opens at the start and q = Count closes at the end, e.g. p = 0, q = 2 over A, B, C brackets
    /// B. The defaults add no brackets.
    /// </summary>
    private string printAncestorSortOrder(List<TreeNode> ancestors, string returnString = "", int p = -2, int q = -1){
        if(p == -1) returnString += "[ ";
        for(int i = 0; i < ancestors.Count; i ++){
            if(q == i){
                returnString += " ] ";
            }
            returnString += $"{ancestors[i].myC.GivenName}";
            if(p == i){
                returnString += " [ ";
            }
            returnString += " ";
        }
        if(q == ancestors.Count()){
            returnString += " ]";
        }
        return returnString;
    }

    private void ClearAllSortingRulesForNode(TreeNode workingNode, TreeNode baseNode, Dictionary<TreeNode, Dictionary<TreeNode, List<TreeNode>>> SortingRules){ //inclusive
        ClearAllButNSortingRulesForNode(workingNode, baseNode, SortingRules, 0);
    }

    /// <summary>
    /// Deletes one rule in both directions and drops any rule list that becomes empty; both nodes
    /// must have rule lists under baseNode.
    /// </summary>
    private void RemoveSpecificPair(TreeNode workingNode, TreeNode tempNode, TreeNode baseNode, Dictionary<TreeNode, Dictionary<TreeNode, List<TreeNode>>> SortingRules){
        SortingRules[baseNode][workingNode].Remove(tempNode);
        SortingRules[baseNode][tempNode].Remove(workingNode);
        if(SortingRules[baseNode][tempNode].Count() == 0) SortingRules[baseNode].Remove(tempNode);
        if(SortingRules[baseNode][workingNode].Count() == 0) SortingRules[baseNode].Remove(workingNode);
    }
    /// <summary>
    /// Deletes every rule of workingNode except its first n, together with their back references,
    /// dropping emptied lists; a node with no rules is left alone.
    /// </summary>
    private void ClearAllButNSortingRulesForNode(TreeNode workingNode, TreeNode baseNode, Dictionary<TreeNode, Dictionary<TreeNode, List<TreeNode>>> SortingRules, int n = 0){
        if(!SortingRules[baseNode].ContainsKey(workingNode))
            return;
        for(int i = SortingRules[baseNode][workingNode].Count() - 1; i >= n; i --){
            var entry1 = SortingRules[baseNode][workingNode][i];
            SortingRules[baseNode][workingNode].Remove(entry1);
            SortingRules[baseNode][entry1].Remove(workingNode);
            if(SortingRules[baseNode][entry1].Count() == 0) SortingRules[baseNode].Remove(entry1);
        }
        if(SortingRules[baseNode][workingNode].Count() == 0) SortingRules[baseNode].Remove(workingNode);
    }

    /// <summary>
    /// The target index is looked up after the removal, so moveNode ends up directly beside
    /// targetNode.
    /// </summary>
    private void MoveNodeLeftOfNode(TreeNode moveNode, TreeNode targetNode, TreeNode baseNode){
        baseNode.myBranches.Remove(moveNode);
        baseNode.myBranches.Insert(baseNode.myBranches.IndexOf(targetNode), moveNode);
    }
    private void MoveNodeRightOfNode(TreeNode moveNode, TreeNode targetNode, TreeNode baseNode){
        baseNode.myBranches.Remove(moveNode);
        baseNode.myBranches.Insert(baseNode.myBranches.IndexOf(targetNode) + 1, moveNode);
    }


    /// <summary>
    /// Greedily reorders the branches of each common-ancestor node so rule partners become
    /// neighbours, then re-lays offsets, fixes paths and pins recorded pairs toward each other, and
    /// finally recurses into every branch so deeper pins take effect below. SortingRules has an
    /// entry for every key in LoopsFromRoot because CreateRuleForEntries adds both together.
    /// </summary>
    private void RecurseApplySortingRules(TreeNode baseNode, Dictionary<TreeNode, Dictionary<TreeNode, List<TreeNode>>> SortingRules, Dictionary<TreeNode, List<Tuple<TreeNode, TreeNode>>> LoopsFromRoot, int[] currentPath){
        if(LoopsFromRoot.ContainsKey(baseNode)){ //only nodes that lie between duplicates get sorted
            // With two branches or fewer, any pair is already adjacent.
            if(baseNode.myBranches.Count() > 2){
                // ii and jj bound the still unsorted slice of myBranches.
                int ii = -1;
                int jj = baseNode.myBranches.Count();
                bool prevswitched = false;
                var workingNode = baseNode.myBranches[0];
                // A pinned-left branch goes first and counts as placed; prevswitched marks that
                // the working node already has its left neighbour.
                if(baseNode.lockLeft != null && baseNode.myBranches[0] != baseNode.lockLeft) {
                    baseNode.myBranches.Remove(baseNode.lockLeft);
                    baseNode.myBranches.Insert(0, baseNode.lockLeft);
                    ii ++;
                    prevswitched = true;
                }

                // A pinned-right branch goes last and is sorted right to left: each step pairs the
                // working node with a neighbour from its rules, consumes that rule, clears the
                // node's others and steps left.
                if(baseNode.lockRight != null) {
                    if(baseNode.myBranches.Last() != baseNode.lockRight) {
                        baseNode.myBranches.Remove(baseNode.lockRight);
                        baseNode.myBranches.Add(baseNode.lockRight);
                    }
                    workingNode = baseNode.lockRight; 
                    jj--;
                    while(jj > ii + 1 && (SortingRules[baseNode].Count() > 0 && SortingRules[baseNode].ContainsKey(workingNode) && SortingRules[baseNode][workingNode].Count() > 0)){
                        // The left pin cannot also be adjacent to the right end, so that rule is
                        // dropped.
                        if(baseNode.lockLeft != null && SortingRules[baseNode][workingNode].Contains(baseNode.lockLeft)){
                            RemoveSpecificPair(workingNode, baseNode.lockLeft, baseNode, SortingRules);
                            continue;
                        }
                        if(SortingRules[baseNode][workingNode].Contains(baseNode.myBranches[jj - 1])){                                
                            RemoveSpecificPair(workingNode, baseNode.myBranches[jj - 1], baseNode, SortingRules);
                            ClearAllSortingRulesForNode(workingNode, baseNode, SortingRules);
                            jj--;
                            workingNode = baseNode.myBranches[jj];
                        }
                        else{ // 1) No simple duplicates, we need to find one to make a move from, 2) once we make a move, we reset the sorting rules and the Base Node / Working Node
                            // Picks the partner with the fewest rules of its own, ties going to
                            // the one further right, and moves it in directly left of the working
                            // node.
                            var tempNode = SortingRules[baseNode][workingNode][0];
                            if(SortingRules[baseNode][workingNode].Count() > 1){
                                for(int tripwire = 1; tripwire < SortingRules[baseNode][workingNode].Count(); tripwire++){
                                    var tripperNode = SortingRules[baseNode][workingNode][tripwire];
                                    if(SortingRules[baseNode][tripperNode].Count() < SortingRules[baseNode][tempNode].Count()) {
                                        tempNode = tripperNode;//less conflicts
                                    }
                                    else if(SortingRules[baseNode][tripperNode].Count() == SortingRules[baseNode][tempNode].Count() && baseNode.myBranches.IndexOf(tempNode) < baseNode.myBranches.IndexOf(tripperNode)) {
                                        tempNode = tripperNode;
                                    }
                                }                                
                            }
                            MoveNodeLeftOfNode(tempNode, workingNode, baseNode);
                            RemoveSpecificPair(workingNode, tempNode, baseNode, SortingRules);
                            ClearAllSortingRulesForNode(workingNode, baseNode, SortingRules);
                            jj--;
                            workingNode = tempNode;
                        }
                    }
                }

                // Main pass, left to right, until the slice closes or no rules remain at this
                // node.
                ii = 0;
                workingNode = baseNode.myBranches[ii];

                 
                // Nodes moved in left of the working node that still have rules of their own.
                List<TreeNode> swappedList = new List<TreeNode>();
                while(ii < jj - 1 && SortingRules[baseNode].Count() > 0){
                    bool didsomething = false;
                    // A single-rule partner of such a node, lying in the unsorted slice, is moved
                    // in directly to its left.
                    if(swappedList.Count() > 0 && !prevswitched){
                        for(int k = swappedList.Count() - 1; k >= 0; k--){
                            var lookupNode = swappedList[k];
                            if(!SortingRules[baseNode].ContainsKey(lookupNode) || SortingRules[baseNode][lookupNode].Count() == 0){
                                swappedList.Remove(lookupNode);
                                continue;
                            }
                            for(int l = 0; l < SortingRules[baseNode][lookupNode].Count(); l ++){
                                var lookupChild = SortingRules[baseNode][lookupNode][l];
                                if(SortingRules[baseNode][lookupChild].Count() == 1 && baseNode.myBranches.IndexOf(lookupChild) >= ii && baseNode.myBranches.IndexOf(lookupChild) < jj){
                                    RemoveSpecificPair(lookupChild, lookupNode, baseNode, SortingRules);
                                    ClearAllSortingRulesForNode(lookupNode, baseNode, SortingRules);

                                    MoveNodeLeftOfNode(lookupChild, lookupNode, baseNode);
                                    swappedList.Remove(lookupNode);
                                    ii++;
                                    prevswitched = false;
                                    workingNode = baseNode.myBranches[ii];
                                    didsomething = true;
                                    break;
                                }
                            }
                        }
                    }
                    if(didsomething) continue;
                    // A node without rules is left where it is, and the pass moves on.
                    if(!SortingRules[baseNode].ContainsKey(workingNode) || SortingRules[baseNode][workingNode].Count() == 0){ ii++;prevswitched = false;workingNode = baseNode.myBranches[ii];continue; }

                    bool alreadyElementSwitched = false;
                    var tempNode = SortingRules[baseNode][workingNode][0];
                    // A node whose left side is still free and has several partners takes one on
                    // its left first and stays the working node, leaving its right side for
                    // another.
                    if(!prevswitched && SortingRules[baseNode][workingNode].Count() > 1){ //push to the left however possible
                        alreadyElementSwitched = true;
                    }
                    // A right neighbour that is already a partner satisfies the rule without
                    // moving anything.
                    if(!alreadyElementSwitched && SortingRules[baseNode][workingNode].Contains(baseNode.myBranches[ii + 1])){
                        RemoveSpecificPair(workingNode, baseNode.myBranches[ii + 1], baseNode, SortingRules);
                        ClearAllSortingRulesForNode(workingNode, baseNode, SortingRules);
                        ii++;
                        prevswitched = true;
                        workingNode = baseNode.myBranches[ii];
                        continue;
                    }
                    // Partner choice skips the right neighbour and prefers nodes not in
                    // swappedList, then fewer rules, then earlier list position.
                    if(alreadyElementSwitched){
                        for(int tripwire = 1; tripwire < SortingRules[baseNode][workingNode].Count(); tripwire++){
                            var wasthingy = SortingRules[baseNode][workingNode][tripwire];
                            if(baseNode.myBranches[ii + 1] != wasthingy){

								if(baseNode.myBranches[ii + 1] == tempNode || (swappedList.Contains(tempNode))) {
									tempNode = wasthingy;
								}
                                else if(baseNode.myBranches[ii + 1] != wasthingy && !swappedList.Contains(wasthingy)){
                                    if(SortingRules[baseNode][wasthingy].Count() < SortingRules[baseNode][tempNode].Count()) {
                                        tempNode = wasthingy;//less conflicts
                                    }
                                    else if(SortingRules[baseNode][wasthingy].Count() == SortingRules[baseNode][tempNode].Count() && baseNode.myBranches.IndexOf(tempNode) > baseNode.myBranches.IndexOf(wasthingy)) {
                                        tempNode = wasthingy;//earlier appearance in the list
                                    }
                                }
                            }
                        }                    
                    }
                    else{
                        for(int tripwire = 1; tripwire < SortingRules[baseNode][workingNode].Count(); tripwire++){
                            var wasthingy = SortingRules[baseNode][workingNode][tripwire];
                            if(baseNode.myBranches[ii + 1] != wasthingy){
                                if(swappedList.Contains(tempNode)) {
                                    tempNode = wasthingy;
                                }
                                else if(!swappedList.Contains(wasthingy)){
                                    if(SortingRules[baseNode][wasthingy].Count() < SortingRules[baseNode][tempNode].Count()) {
                                        tempNode = wasthingy;//less conflicts
                                    }
                                    else if(SortingRules[baseNode][wasthingy].Count() == SortingRules[baseNode][tempNode].Count() && baseNode.myBranches.IndexOf(tempNode) > baseNode.myBranches.IndexOf(wasthingy)) {
                                        tempNode = wasthingy;//earlier appearance in the list
                                    }
                                }
                            }
                        }                    
                    }

                    // A partner that was already placed cannot be reached from a taken left side,
                    // so the rule is just dropped.
                    if(prevswitched && swappedList.Contains(tempNode)){
                        RemoveSpecificPair(workingNode, tempNode, baseNode, SortingRules);
                        if(!SortingRules[baseNode].ContainsKey(tempNode) || SortingRules[baseNode][tempNode].Count() <= 0)
                            swappedList.Remove(tempNode);
                    }
                    else if(!prevswitched && swappedList.Contains(tempNode)){
                        // With the left side free, the working node moves beside the already
                        // placed partner instead.
                        RemoveSpecificPair(workingNode, tempNode, baseNode, SortingRules);
                        MoveNodeLeftOfNode(workingNode, tempNode, baseNode);
                        ClearAllSortingRulesForNode(tempNode, baseNode, SortingRules);
                        swappedList.Remove(tempNode);
                        if(SortingRules[baseNode].ContainsKey(workingNode) && SortingRules[baseNode][workingNode].Count() > 0) {swappedList.Remove(workingNode);}
                        ii++;
                        prevswitched = false;
                        workingNode = baseNode.myBranches[ii];
                    }
                    else if(alreadyElementSwitched){
                        RemoveSpecificPair(workingNode, tempNode, baseNode, SortingRules);
                        MoveNodeLeftOfNode(tempNode, workingNode, baseNode);
                        if(SortingRules[baseNode].ContainsKey(tempNode) && SortingRules[baseNode][tempNode].Count() > 0) {swappedList.Add(tempNode);}
                        ii++;
                        prevswitched = true;

                    }
                    else{
                        // Default: the partner moves in directly to the right and becomes the
                        // working node.
                        RemoveSpecificPair(workingNode, tempNode, baseNode, SortingRules);
                        ClearAllSortingRulesForNode(workingNode, baseNode, SortingRules);
                        MoveNodeRightOfNode(tempNode, workingNode, baseNode);
                        ii++;
                        prevswitched = true;
                        workingNode = baseNode.myBranches[ii];
                    }

                }
            }
            // Offsets are rebuilt in the new order, each branch placed after the previous width
            // plus spacing.
            int thisLayerCount = currentPath.Count();
            float rightmostpos = 0;
            for(int i = 0; i < baseNode.myBranches.Count(); i++){
                baseNode.myBranches[i].myOffset = rightmostpos;
                rightmostpos += baseNode.myBranches[i].myRightmostLeafPos + horizontalSpacing;
                // Branches that changed slot get their path index at this depth rewritten across
                // their whole subtree.
                if(baseNode.myBranches[i].myPath[thisLayerCount] != i) RecurseSetGen(baseNode.myBranches[i], i, thisLayerCount);
            }
            
            // For each recorded pair whose branches here are now neighbours, the right one pins
            // its path leftward and the left one pins rightward, so the two copies meet in the
            // middle.
            for(int i = 0; i < LoopsFromRoot[baseNode].Count(); i ++){
                var firstcopy = LoopsFromRoot[baseNode][i].Item1;
                var secondcopy = LoopsFromRoot[baseNode][i].Item2;
                try{
                    if(firstcopy.myPath[thisLayerCount] == secondcopy.myPath[thisLayerCount] + 1){
                        RecurseSetLeftmost(baseNode.myBranches[firstcopy.myPath[thisLayerCount]], firstcopy, thisLayerCount + 1);
                        RecurseSetRightmost(baseNode.myBranches[secondcopy.myPath[thisLayerCount]], secondcopy, thisLayerCount + 1);
                    }
                    else if(firstcopy.myPath[thisLayerCount] == secondcopy.myPath[thisLayerCount] - 1){
                        RecurseSetRightmost(baseNode.myBranches[firstcopy.myPath[thisLayerCount]], firstcopy, thisLayerCount + 1);
                        RecurseSetLeftmost(baseNode.myBranches[secondcopy.myPath[thisLayerCount]], secondcopy, thisLayerCount + 1);
                    }
                }
                catch(Exception e){
                    Debug.Log($"Error in tree for {baseParentNode.myC.GivenName} in the setright/leftmost block for {baseNode.myC.GivenName}\n");
                    Debug.LogException(e, this);
                }
            }
        }
        // Children are sorted after this node's pins are set, so those pins apply at the next
        // level.
        for(int i = 0; i < baseNode.myBranches.Count(); i ++){
            var newpath = new int[currentPath.Count() + 1];
            Array.Copy(currentPath, newpath, currentPath.Count());
            newpath[currentPath.Count()] = i;
            try{
                RecurseApplySortingRules(baseNode.myBranches[i], SortingRules, LoopsFromRoot, newpath);
            }
            catch(Exception e){
                Debug.Log($"Error in tree for {baseParentNode.myC.GivenName} sorting nodes for {baseNode.myBranches[i].myC.GivenName}\n");
                Debug.LogException(e, this);
            }
        }
    }

    /// <summary>
    /// Pins the branch on tree's path as lockRight at each level going down, moving it to the last
    /// slot and re-laying offsets; the walk stops at the first level already pinned to another
    /// branch.
    /// </summary>
    private void RecurseSetRightmost(TreeNode baseNode, TreeNode tree, int gen){

        if(gen >= tree.myPath.Length){ 
            return;
        }
        if(baseNode.lockRight == null || baseNode.lockRight == baseNode.myBranches[tree.myPath[gen]]){
            if(baseNode.lockRight == null){
                var lretval = baseNode.myBranches[tree.myPath[gen]];
                baseNode.lockRight = lretval;
                if(tree.myPath[gen] < baseNode.myBranches.Count() - 1){
                    baseNode.myBranches.Remove(lretval);
                    baseNode.myBranches.Add(lretval);
                    float rightmostpos = 0;
                    for(int i = 0; i < baseNode.myBranches.Count(); i++){
                        baseNode.myBranches[i].myOffset = rightmostpos;
                        rightmostpos += baseNode.myBranches[i].myRightmostLeafPos + horizontalSpacing;
                        // Rewrites moved paths, including tree's own, so the next level's index
                        // lookup still finds the right branch.
                        if(baseNode.myBranches[i].myPath[gen] != i) RecurseSetGen(baseNode.myBranches[i], i, gen);
                    }
                }
            }
            RecurseSetRightmost(baseNode.myBranches[tree.myPath[gen]], tree, gen + 1);
        }
    }

    /// <summary>
    /// Mirror of RecurseSetRightmost, pinning the path's branch to the first slot with lockLeft.
    /// </summary>
    private void RecurseSetLeftmost(TreeNode baseNode, TreeNode tree, int gen){
        if(gen >= tree.myPath.Length){ 
            return;
        }
        if(baseNode.lockLeft == null || baseNode.lockLeft == baseNode.myBranches[tree.myPath[gen]]){
            if(baseNode.lockLeft == null){
                var lretval = baseNode.myBranches[tree.myPath[gen]];
                baseNode.lockLeft = lretval;
                
                if(tree.myPath[gen] > 0){
                    baseNode.myBranches.Remove(lretval);
                    baseNode.myBranches.Insert(0, lretval);
                    float rightmostpos = 0;
                    for(int i = 0; i < baseNode.myBranches.Count(); i++){
                        baseNode.myBranches[i].myOffset = rightmostpos;
                        rightmostpos += baseNode.myBranches[i].myRightmostLeafPos + horizontalSpacing;
                        if(baseNode.myBranches[i].myPath[gen] != i) RecurseSetGen(baseNode.myBranches[i], i, gen);
                    }
                }
            }
            RecurseSetLeftmost(baseNode.myBranches[tree.myPath[gen]], tree, gen + 1);
        }
    }

    /// <summary>
    /// Sets the path index at depth gen to newval for this node and every node below it.
    /// </summary>
    private void RecurseSetGen(TreeNode baseNode, int newval, int gen){
        baseNode.myPath[gen] = newval;
        foreach(TreeNode branch in baseNode.myBranches){ 
            RecurseSetGen(branch, newval, gen);
        }
    }
    /// <summary>
    /// Moves a subtree down by changeAmount and prunes nodes below the fourth generation row, 1040.
    /// E.g. a copy moved from 260 to 780: its parents go from 520 to 1040 and stay, its
    /// grandparents go from 780 to 1300 and are removed. Returns the number of nodes pruned.
    /// </summary>
    private int RecurseChangeGenpos(TreeNode node, float changeAmount, bool isAncestorTree = true){
        List<TreeNode> allNodes = isAncestorTree ? allAncestorNodes : allDescendantNodes;
        Dictionary<Character, List<TreeNode>> repeatChecker = isAncestorTree ? AncestorRepeatChecker : DescendantRepeatChecker;

        node.myGenPos += changeAmount;
        int retval = 0;
        foreach(TreeNode trav in node.myBranches){
            retval += RecurseChangeGenpos(trav, changeAmount, isAncestorTree);
            // Children are shifted first, so the prune test sees their new depth.
            if(trav.myGenPos > 1040f){
                repeatChecker[trav.myC].Remove(trav);
                allNodes.Remove(trav);
                retval ++;
            }
        }
        node.myBranches.RemoveAll(parent => parent.myGenPos > 1040f);
        // After a prune the width is rebuilt from the remaining branches: two leaves give offsets
        // 0 and 220 and a width of 220, and no branches give 0.
        if(retval > 0){
            node.myLeftmostLeafPos = node.myRightmostLeafPos = node.myLeftmostBranchPos = node.myRightmostLeafPos = 0;
            if(node.myBranches.Count > 0){
                for(int i = 0; i < node.myBranches.Count(); i++){
                    node.myBranches[i].myOffset = node.myRightmostLeafPos;
                    node.myRightmostLeafPos += node.myBranches[i].myRightmostLeafPos + horizontalSpacing;
                }
                node.myRightmostLeafPos -= horizontalSpacing;
            }
        }
        return retval;
    }
    /// <summary>
    /// Post-order, so each node's branches are finished before it takes the midpoint of its first
    /// and last owned branches. E.g. owned branches at offsets 0 and 440, each with myPos 110, give
    /// 330; a node without owned branches gets 0. Returns that myPos.
    /// </summary>
    private float RecurseCenterParentTree(TreeNode node){
        for(int i = 0; i < node.myBranches.Count(); i ++){
            RecurseCenterParentTree(node.myBranches[i]);
        }

        node.myPos = 0;
        if(node.myBranches.Count() > 0){
            bool containsOnlySpouses = false;
            for(int i = 0; i < node.myBranches.Count(); i++){
                if(node.myBranches[i].mySources[0] == node){
                    containsOnlySpouses = true;
                    break;
                }
            }
            if(containsOnlySpouses){
                float l = 0;
                for(int i = 0; i < node.myBranches.Count(); i ++){
                    if(node.myBranches[i].mySources[0] == node){
                        l = node.myBranches[i].myOffset + node.myBranches[i].myPos;
                        break;
                    }
                }
                float r = 0;
                for(int i = node.myBranches.Count() - 1; i >= 0; i--){
                    if(node.myBranches[i].mySources[0] == node){
                        r = node.myBranches[i].myOffset + node.myBranches[i].myPos;
                        break;
                    }
                }
                node.myPos = 0.5f*(l + r);
            }
        }

        return node.myPos;
    }
    /// <summary>
    /// Branches receive the node's offset without its myPos, so centering moves only the node
    /// itself: root offset -330 and pos 330 gives 0, and a branch at offset 0 with pos 110 gives
    /// -220.
    /// </summary>
    private void RecurseGetFinalPos(TreeNode node, float offset = 0, bool skipRoot = false){
        node.myFinalPos = node.myOffset + node.myPos + offset;
        foreach(TreeNode branch in node.myBranches){
            if(branch.mySources[0] == node){
                RecurseGetFinalPos(branch, node.myOffset + offset);
            }
        }
    }
    /// <summary>
    /// Draws the portrait, its lines to every source and, in the descendant tree, spouse icons or
    /// brackets, then the owned branches, then this node's stem and bar to its branches. Lines go
    /// to sibling index 0, so they render behind portraits however late they are made.
    /// </summary>
    private void RecursePrintParentTree(TreeNode node, float offset, bool isAncestorTree, bool skipRoot = false){
        float genflip = isAncestorTree ? 1 : -1;
        List<TreeNode> allNodes = isAncestorTree ? allAncestorNodes : allDescendantNodes;
        float sourcedistancemods = 0;
        float spousedistancemod = 0;
        node.myFinalPos = node.myOffset + node.myPos + offset + sourcedistancemods;
        if(!skipRoot){
            DrawNode(node.myC, node.myFinalPos + sourcedistancemods, genflip * (node.myGenPos + spousedistancemod), true);
            for(int i = 0; i < node.mySources.Count(); i ++){
                // Each source line rises from that source's connector row, 130 before its nearest
                // branch row, to this node at its own offset for that source.
                DrawVerticalLine(node.myFinalPos + node.mySourcesOffsets[i], 
                    genflip * (node.mySources[i].myBranches.Min(a => a.myGenPos) - 130), 
                    genflip * node.myGenPos, 8, true);
            }
            if(!isAncestorTree) {
                // MATCH SPOUSE PARAMS
                int k = 0;
                var mySpouses = GameData.Instance.Family[node.myC].Where(kvp => kvp.Item2 == "Spouse").ToList();
                for(int i = 0; i < mySpouses.Count(); i ++){
                    bool draw = true;
                    // A spouse who also appears in the descendant tree may already be linked by
                    // other lines.
                    if(DescendantRepeatChecker.ContainsKey(mySpouses[i].Item1)){ // if we're drawing the spouse as a root node or child somewhere eventually
                        bool spouseWasChild = false;
                        foreach(var sib in node.myBranches){ //if we're drawing the spouse as a sibling (hide the spouse icon)
                            // A branch that also hangs from the spouse means the couple already
                            // share a child line, so no icon is drawn.
                            if(sib.mySources.Any(a => a.myC == mySpouses[i].Item1)){
                                spouseWasChild = true;
                                break;
                            }
                        }
                        if(spouseWasChild) {
                            draw = false;                        
                            continue;
                        }
                        // For a leaf, every leaf copy of the spouse is tried; with nothing between
                        // them except spouses of either partner, the two are joined by a bracket
                        // 130 beyond the deeper row in place of an icon.
                        if(node.myBranches.Count() <= 0) { //If we don't draw it as a sibling and we are the lowest generation, consider how to draw it

                            var allSpouses = GameData.Instance.Family[node.myC].Where(kvp => kvp.Item2 == "Spouse").Union(GameData.Instance.Family[mySpouses[i].Item1].Where(kvp => kvp.Item2 == "Spouse")).Select(a=>a.Item1).ToList();

                            foreach(var spouse in DescendantRepeatChecker[mySpouses[i].Item1]){
                                if(spouse.myBranches.Count() > 0) {continue;}
                                var conflictingnodes = allDescendantNodes.Where(p => p.myGenPos <= Math.Max(node.myGenPos, spouse.myGenPos) && p.myGenPos >= Math.Min(node.myGenPos, spouse.myGenPos) && p.myC != node.myC && p.myC != spouse.myC && p.myFinalPos > Math.Min(node.myFinalPos, spouse.myFinalPos) && p.myFinalPos < Math.Max(node.myFinalPos, spouse.myFinalPos));
                                var bad_conflicting_nodes = conflictingnodes.Where(a => !(allSpouses.Contains(a.myC)));
                                if(bad_conflicting_nodes.Count() == 0){
                                    draw = false;
                                    DrawVerticalLine(node.myFinalPos, 
                                        genflip * (Math.Max(node.myGenPos, spouse.myGenPos) + 130), 
                                        genflip * node.myGenPos, 8, true);
                                    DrawVerticalLine(spouse.myFinalPos, 
                                        genflip * (Math.Max(node.myGenPos, spouse.myGenPos) + 130), 
                                        genflip * spouse.myGenPos, 8, true);
                                    DrawHorizontalLine(node.myFinalPos, 
                                        spouse.myFinalPos, 
                                        genflip * (Math.Max(node.myGenPos, spouse.myGenPos) + 130), 8, true);
                                }
                            }
                            
                        }
                    }

                    // k counts only the icons drawn, so several spouses stack spouseSpacing apart.
                    if(draw){
                        DrawNode(mySpouses[i].Item1, node.myFinalPos + sourcedistancemods + spouseOffsetX + k*spouseSpacing, 
                            genflip * (node.myGenPos + spousedistancemod) + spouseOffsetY, true, spouseScale);
                        k ++;
                    }

                    
                }
            }
        }
        // Only owned branches are printed, so a merged node is drawn once, from its first source.
        for(int i = node.myBranches.Count() - 1; i >= 0; i --){
            var trav = node.myBranches[i];
            if(trav.mySources[0] == node){
                RecursePrintParentTree(trav, node.myOffset + offset, isAncestorTree, false);
            }
        }


        if(node.myBranches.Count() > 0){

            // Vertical Draw
            DrawVerticalLine(node.myFinalPos, genflip * node.myGenPos, 
                genflip * (node.myBranches.Min(a => a.myGenPos) - 130), 8, true);

            // The bar spans the node and every branch's line endpoint, so one aligned branch needs
            // no bar.
            if(node.myBranches.Count() > 1 || (node.myBranches.Count() == 1 && node.myFinalPos != node.myBranches[0].myFinalPos)){
                // Horizontal Draw
                DrawHorizontalLine(Math.Min(node.myFinalPos,
                    node.myBranches.Min(a => a.myFinalPos + a.mySourcesOffsets[a.mySources.IndexOf(node)])), 
                    Math.Max(node.myFinalPos, 
                    node.myBranches.Max(a => a.myFinalPos + a.mySourcesOffsets[a.mySources.IndexOf(node)])), 
                    genflip * (node.myBranches.Min(a => a.myGenPos) - 130), 8, true);
            }
        }
    }
    /// <summary>
    /// Links the copies of each character that were not merged, consecutive in list order. Copies
    /// with nothing between them on their row get a thin bar on that row; otherwise the line
    /// detours beyond the outermost row, 195 past the deepest node, and each character needing a
    /// detour pushes the next one 20 further out.
    /// </summary>
    private void DrawUnresolvedRepeats(float offset, bool isAncestorTree = true){
        float genFlip = isAncestorTree ? 1 : -1;
        Dictionary<Character, List<TreeNode>> repeatChecker = isAncestorTree ? AncestorRepeatChecker : DescendantRepeatChecker;
        List<TreeNode> allNodes = isAncestorTree ? allAncestorNodes : allDescendantNodes;
        TreeNode baseNode = isAncestorTree ? baseParentNode : baseChildNode;
        float highestgenpos = genFlip * (allNodes.Max(a => a.myGenPos) + 195f);
        foreach(KeyValuePair<Character, List<TreeNode>> kvp in repeatChecker){
            if(kvp.Value.Count() > 1){
                bool setawayflag = false;
                for(int i = 1; i < kvp.Value.Count(); i++){
                    var firstcopy = kvp.Value[i-1];
                    var secondcopy = kvp.Value[i];
                    var conflictingnode = allNodes.Where(p => genFlip * p.myGenPos == genFlip * firstcopy.myGenPos && p.myC != firstcopy.myC && p.myFinalPos > Math.Min(firstcopy.myFinalPos, secondcopy.myFinalPos) && p.myFinalPos < Math.Max(firstcopy.myFinalPos, secondcopy.myFinalPos)).FirstOrDefault();
                    if(conflictingnode == null){
                        DrawHorizontalLine(firstcopy.myFinalPos + offset, 
                            secondcopy.myFinalPos + offset, 
                            genFlip * firstcopy.myGenPos, 
                            3, true);
                    }
                    else{
                        DrawVerticalLine(firstcopy.myFinalPos + offset + repeatOffset, genFlip * firstcopy.myGenPos, 
                            highestgenpos, 3, true);
                        DrawVerticalLine(secondcopy.myFinalPos + offset + repeatOffset, genFlip * secondcopy.myGenPos, 
                            highestgenpos, 3, true);
                        DrawHorizontalLine(firstcopy.myFinalPos + offset + repeatOffset, secondcopy.myFinalPos + offset + repeatOffset, 
                            highestgenpos, 3, true);
                        setawayflag = true;
                    }
                    
                }
                if(setawayflag){
                    highestgenpos += genFlip*20;
                }
            }
        }
    }
    /// <summary>
    /// Endpoints are sorted, and endcap adds the thickness so the bar reaches half a thickness past
    /// each end and closes corner joins: 0 to 220 at thickness 8 gives width 228 centered on 110.
    /// </summary>
    private void DrawHorizontalLine(float x1, float x2, float centerY, float thickness = 8f, bool endcap = true){
        if(x1 > x2){
            var tmp = x2;x2 = x1;x1 = tmp;
        }
        var width = x2 - x1 + (endcap ? thickness : 0);
        var center = (x1 + x2)*0.5f;
        Image Obj = Instantiate(Line, Content);
        Obj.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
        Obj.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, thickness);
        // Sibling index 0 puts the line behind every portrait under Content.
        Obj.transform.SetSiblingIndex(0);
        Obj.rectTransform.anchoredPosition = new Vector2(center, centerY);
    }
    /// <summary>
    /// Same as DrawHorizontalLine with the axes swapped.
    /// </summary>
    private void DrawVerticalLine(float centerX, float y1, float y2, float thickness = 8f, bool endcap = true){
        if(y1 > y2){
            var tmp = y2;y2 = y1;y1 = tmp;
        }
        var height = y2 - y1 + (endcap ? thickness : 0);
        var center = (y1 + y2)*0.5f;
        var Obj = Instantiate(Line, Content);
        Obj.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, thickness);
        Obj.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        Obj.transform.SetSiblingIndex(0);
        Obj.rectTransform.anchoredPosition = new Vector2(centerX, center);
    }
    /// <summary>
    /// Center anchors and pivot make (x, y) relative to the middle of Content, the coordinate space
    /// all tree positions use. The portrait is recorded for the hover test, and its button, when
    /// requested, rebuilds the view on c under the same rule as Update.
    /// </summary>
    private void DrawNode(Character c, float x, float y, bool buttonListener, float scale = 1f) {
        var node = Instantiate(VillagerPrefab, Content);
        var portrait = node.GetComponentInChildren<VillagerPortrait>();
        portrait.Character = c;
        _portraits.Add(portrait);
        var rect = node.GetComponent<RectTransform>();
        rect.anchorMin = new Vector2(0.5f, 0.5f);
        rect.anchorMax = new Vector2(0.5f, 0.5f);
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = new Vector2(x, y);
        rect.localScale = new Vector3(scale, scale, 1);
        if (buttonListener) {
            var button = node.GetComponentInChildren<Button>();
            button.onClick.AddListener(() => {
                if(c != _current && GameData.Instance.CurrentSimulation.MeetCharacters.Contains(c))
                    Initialize(c);
            });
            _allButtons.Add(button);
        }
    }

    /// <summary>
    /// Orders copies by path length, shorter first, then by path indices left to right; equal paths
    /// return 1.
    /// </summary>
    private static int prioritizeDupes(TreeNode first, TreeNode second){
        if(first.myPath.Length != second.myPath.Length) return first.myPath.Length.CompareTo(second.myPath.Length);
        for(int i = 0; i < first.myPath.Length && i < second.myPath.Length; i++){
            if(first.myPath[i] != second.myPath[i]) return first.myPath[i].CompareTo(second.myPath[i]);
        }
        return 1;
    }
}
