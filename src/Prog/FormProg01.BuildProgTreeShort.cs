namespace galneTra.Prog {

public partial class FormProg01 : FormWithReturnCode {

	void BuildProgTree_Short() {
		L0 = 0;
		pIndex = 0;

		//titolo
		labelProgTree.Text = TRANSLATE(eMsgProg.QuickMenu_Title);
		treeViewProg.Nodes.Add(TRANSLATE(eMsgProg.QuickMenu_Title));

		// 1) Menu programmazione completa --> OPEN FULL PROGRAMMING 
        myProgEl[pIndex] = new ProgEl(0, "EnterFullProgramming", 0, 0, "("+(pIndex + 1).ToString()+") "+TRANSLATE(eMsgProg.QuickMenu_EnterFull), "", 0, 0, ProgEl.eShow.action, false, pIndex);			//alla riga0 collego il nome della funzione che devo chiamare 
        treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);

		//Mixers
        L1=0;
        while (L1 < (getVMCDataFile().VMCGen.NumMixers)) { //aggiungo tutti i miei lavaggi   
          // Wash entries number mixers from 1 (L1 + 1) while pIndex labels keep counting after the
          // full-programming entry, e.g. mixer 1 shows "(2)".
          myProgEl[pIndex] = new ProgEl(0, "Washing", (byte)(L1 + 1), L1, "(" + (pIndex + 1).ToString() + ") " + TRANSLATE(eMsgProg.QuickMenu_WashingMixer) + " " + (L1 + 1), "", 0, 0, ProgEl.eShow.action, false, pIndex);
          treeViewProg.Nodes[L0].Nodes.Add(myProgEl[pIndex++].pNode);
          L1++;
        }

        //finito, faccio expand completo !
        treeViewProg.ExpandAll();
        treeViewProg.Focus();				//cambio focus
        // Focus() lands on the first child node, so the root must be selected after it; swapping
        // these two lines leaves the selection on the first action.
        treeViewProg.SelectedNode = treeViewProg.Nodes[0]; //attenzione xchè quando faccio il focus seleziona solo il primo, e devo mettermi sul root
        // pIndex ends as 1 + NumMixers, the count of action entries.
        numTotNodes = pIndex;
	}

    }
}
