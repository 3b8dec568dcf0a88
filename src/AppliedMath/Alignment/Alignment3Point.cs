using System;
using System.Collections.Generic;

using Rendario.Types;

namespace Rendario.AppliedMath.Alignment
{
    ///<summary>
    ///This is a true 3 point alignment.  
    ///Note that Skew in this case is just a matrix.
    ///Since true skew is an affine transform  of TransData.
    ///Although we calculate Skew here to ensure inverse transform is true
    ///</summary>
    /// <remarks>Use 2 or 3 base-aligned points, 1 point with default skew angle provided or 1 point.
    /// For better results apply AlignmentRefinement after creation of the instance of this class
    /// </remarks>
    /// <threadsafety instance="false" static="false"/>
    public class Alignment3Point : AlignmentBase
    {
        /// <summary>
        /// Class representing alignment pairs of points. Methods of this class create new instances of this class
        /// that represent the base-aligned pairs of points after each change.
        /// </summary>
        private class AlignmentData
        {
            /// <summary>
            /// The list is replaced, never shared, so a failed calculation leaves the outer list
            /// untouched.
            /// </summary>
            private List<AlignmentPair> _alignmentDataPairList;

            private TransformData _transData;

            ///<summary>
            /// Default constructor. Creates empty list of alignment pairs and default TransformData object.
            ///</summary>
            public AlignmentData()
            {
                _alignmentDataPairList = new List<AlignmentPair>();
                _transData = new TransformData();
            }

            /// <summary>
            /// Copy constructor. Contructs the new instance with a copy of the pair list and TransformData
            /// object equal to the default constructor value.
            /// </summary>
            /// <param name="pairListToCopy"></param>
            public AlignmentData(List<AlignmentPair> pairListToCopy)
            {
                // The copy lets the caller change the list freely, and _pairList stays intact
                // until AcceptAlignment runs.
                _alignmentDataPairList = new List<AlignmentPair>(pairListToCopy);
                _transData = new TransformData();
            }

            public List<AlignmentPair> PairList
            {
                get { return _alignmentDataPairList; }
                set { _alignmentDataPairList = value; }
            }

            public TransformData TransData
            {
                get { return _transData; }
                set { _transData = value; }
            }
        }

        /// <summary>
        /// Up to three pairs are allowed, which matches the cases in CalculateTransform.
        /// </summary>
        private const int _maximumNumberOfAlgPairs = 3;
        private const string _invalidNumberOfPointsMessage = "Number of alignment points must be smaller or equal to {0}";
        private const string _invalidAlignmentPointsMessage = "Invalid alignment coordinates. This may be caused by equal or collinear points. ";

        private List<AlignmentPair> _pairList;

        private double _defaultDeskewAngle;

        ///<summary>
        /// Default ctor.
        ///</summary>
        public Alignment3Point()
        {
            _pairList = new List<AlignmentPair>();
        }

        /// <summary>
        /// Tries to add a new alignment point, once all points are set it updates Alignment with them.
        /// </summary>
        /// <param name="algPair">The new alignment point to add.</param>
        /// <exception cref="InvalidAlignmentOperationException">Thrown if there are already maximum 3 points
        /// in the pair list.</exception>
        public void AddLockPair(AlignmentPair algPair)
        {
            // The order of steps is copy, change, calculate, then accept. If CalculateTransform
            // throws, the previous alignment stays in force.
            if (_pairList.Count < _maximumNumberOfAlgPairs)
            {
                AlignmentData newData = new AlignmentData(_pairList);
                newData.PairList.Add(algPair);
                CalculateTransform(newData, _defaultDeskewAngle);
                AcceptAlignment(newData);
            }
            else throw new InvalidAlignmentOperationException(string.Format(_invalidNumberOfPointsMessage, _maximumNumberOfAlgPairs));
        }

        ///<summary>
        /// Method for replacing pair of points. Updates the alignment transforms.
        ///</summary>
        ///<param name="index">The index of the pair to be replaced.</param>
        ///<param name="algPair">The new pair of alignment points.</param>
        ///<exception cref="ArgumentOutOfRangeException">Thrown if the index is invalid,</exception> 
        public void ReplaceLockPair(int index, AlignmentPair algPair)
        {
            CheckAlignmentPointIndex(index);
            AlignmentData newData = new AlignmentData(_pairList);
            newData.PairList[index] = algPair;
            CalculateTransform(newData, _defaultDeskewAngle);
            AcceptAlignment(newData);
        }

        ///<summary>
        /// Method for deleting an alignment pair of points. It removes the pair with define ID and ensures the
        /// internal TransData object is updated with alignment data.
        ///</summary>
        ///<param name="index"></param>
        public void RemoveLockPair(int index)
        {
            CheckAlignmentPointIndex(index);
            AlignmentData newData = new AlignmentData(_pairList);
            newData.PairList.RemoveAt(index);
            CalculateTransform(newData, _defaultDeskewAngle);
            AcceptAlignment(newData);
        }

        ///<summary>
        /// Method for retrieving pair of points representing the alignment data. 
        ///</summary>
        ///<param name="index">The array index.</param>
        ///<value>Pair with alignment data representing one alignment point.</value>
        ///<returns>The alignment point with given ID.</returns>
        ///<exception cref="ArgumentOutOfRangeException">Thrown if the index is invalid.</exception>
        public AlignmentPair GetLockPair(int index)
        {
            return _pairList[index];
        }

        ///<summary>
        /// Removes all alignment pairs from the alignment and resets the TransData object to the default value stored
        /// in the instance.
        ///</summary>
        public void DeleteAllLockPairs()
        {
            _pairList.Clear();
            // The reset uses the default deskew angle, the same as the zero-pair case of
            // CalculateTransform.
            TransData = new TransformData(_defaultDeskewAngle);
        }

        /// <summary>
        /// Query property for retrieving the number of alignment points added to the alignment.
        /// </summary>
        /// <returns>The number of alignment points added to the alignment.</returns>
        public int NumberOfPoints
        {
            get { return _pairList.Count; }
        }

        /// <summary>
        /// Must return true if alignment has been performed at least once.
        /// </summary>
        public override bool IsDefined
        {
            // An instance is defined when it holds at least one pair, even though a default-skew
            // transform exists with zero pairs.
            get { return _pairList.Count > 0; }
        }

        ///<summary>
        /// The value allows you to assign default deskew angle used in alignment. If set it recalculates the complete alignment.
        ///</summary>
        public double DefaultDeskewAngle
        {
            get { return _defaultDeskewAngle; }
            set 
            { 
                // The field is assigned before the recalculation, so if the recalculation throws,
                // the new angle is kept while the old transform remains.
                _defaultDeskewAngle = value;
                AlignmentData newData = new AlignmentData(_pairList);
                CalculateTransform(newData, _defaultDeskewAngle);
                AcceptAlignment(newData);
            }
        }

        ///<summary>
        /// Calculates the ToAligned and ToBase transformation objects from the input list.
        ///</summary>
        ///<param name="algData">The algorithm data object containing the list of alignment pairs of points and
        ///the transformation data object that should be updated and represent the alignment data for the current
        ///alignment pairs.</param>
        ///<param name="defaultSkew">Deskew angle used for 0 or 1 point alignment.</param>
        ///<exception cref="InvalidAlignmentOperationException">Thrown if coordinates for the alignment are invalid.</exception>
        private static void CalculateTransform(AlignmentData algData, double defaultSkew)
        {
            List<AlignmentPair> pairList = algData.PairList;
            int numberOfPairs = pairList.Count;
            switch (numberOfPairs)
            {
                case 0:
                    // With no pairs, the transform is a pure rotation by the default skew and has
                    // no shift.
                    algData.TransData = new TransformData(defaultSkew);
                    break;
                case 1:
                    // With one pair, only the shift is fitted, and the default skew supplies the
                    // rotation.
                    algData.TransData = new TransformData(defaultSkew);
                    CalculateTransformShifts(pairList[0], algData.TransData);
                    break;
                case 2:
                    // For 2 point alignment we use skew and center
                    AlignmentPair firstPair = pairList[0];
                    AlignmentPair secondPair = pairList[1];
                    // With two pairs, the solution is a similarity: rotation and scale, written [a
                    // b; −b a], fitted from one pair of deltas.
                    DoublePoint alignedDelta = secondPair.AlignedCoordinates - firstPair.AlignedCoordinates;
                    DoublePoint baseDelta = secondPair.BaseCoordinates - firstPair.BaseCoordinates;
                    MatrixLinearD helpMatrix = new MatrixLinearD();
                    helpMatrix.SetRow(MatrixLinearD.Order.First, baseDelta);
                    // The second row is the perpendicular of baseDelta, which gives the 2x2 system
                    // for a and b. It is singular when the base points coincide.
                    helpMatrix.SetRow(MatrixLinearD.Order.Second, new DoublePoint(baseDelta.Y, -baseDelta.X));
                    DoublePoint result = SolveEquation(alignedDelta, helpMatrix);

                    // The [a b; −b a] form keeps the fitted matrix a pure rotation and scale, with
                    // no shear.
                    MatrixLinearD alignedSkew = new MatrixLinearD(result.X, result.Y, -result.Y, result.X);
                    algData.TransData.ToAlignedTransform.Skew = alignedSkew;
                    algData.TransData.ToBaseTransform.Skew = ComputeToStageSkew(alignedSkew);
                    CalculateTransformShifts(firstPair, algData.TransData);
                    break;
                case 3:
                    // For 3 points we use regular linear matrix
                    AlignmentPair alignmentPair1 = pairList[0];
                    AlignmentPair alignmentPair2 = pairList[1];
                    AlignmentPair alignmentPair3 = pairList[2];

                    alignedDelta = alignmentPair2.AlignedCoordinates - alignmentPair1.AlignedCoordinates;
                    baseDelta = alignmentPair2.BaseCoordinates - alignmentPair1.BaseCoordinates;
                    DoublePoint alignedDelta2 = alignmentPair3.AlignedCoordinates - alignmentPair2.AlignedCoordinates;
                    DoublePoint baseDelta2 = alignmentPair3.BaseCoordinates - alignmentPair2.BaseCoordinates;
                    helpMatrix = new MatrixLinearD();
                    // Each row of the full matrix solves M·row = the two aligned components, using
                    // the base deltas of pairs 1→2 and 2→3. Collinear base points make M singular.
                    helpMatrix.SetRow(MatrixLinearD.Order.First, baseDelta);
                    helpMatrix.SetRow(MatrixLinearD.Order.Second, baseDelta2);
                    alignedSkew = new MatrixLinearD();
                    alignedSkew.SetRow(MatrixLinearD.Order.First,
                                       SolveEquation(new DoublePoint(alignedDelta.X, alignedDelta2.X),
                                                                   helpMatrix));

                    alignedSkew.SetRow(MatrixLinearD.Order.Second,
                                       SolveEquation(new DoublePoint(alignedDelta.Y, alignedDelta2.Y),
                                                                   helpMatrix));
                    
                    algData.TransData.ToAlignedTransform.Skew = alignedSkew;
                    algData.TransData.ToBaseTransform.Skew = ComputeToStageSkew(alignedSkew);
                    // The shifts are always anchored on the first pair.
                    CalculateTransformShifts(alignmentPair1, algData.TransData);
                    break;
                default:
                    // This case cannot be reached through AddLockPair, which caps the list at
                    // three pairs.
                    throw new InvalidAlignmentOperationException(string.Format(_invalidNumberOfPointsMessage, _maximumNumberOfAlgPairs));
            }
        }

        /// <summary>
        /// Right-hand equation solver.
        /// </summary>
        /// <param name="domainVector"></param>
        /// <param name="matrix"></param>
        /// <returns></returns>
        private static DoublePoint SolveEquation(DoublePoint domainVector, MatrixLinearD matrix)
        {
            // Cramer's rule is used, so a singular matrix has to be rejected before the division
            // by the determinant.
            if (matrix.IsSingular) throw new InvalidAlignmentOperationException(_invalidAlignmentPointsMessage);
            var determinant = matrix.Det;
            MatrixLinearD firstMatrix = (MatrixLinearD)matrix.Clone();
            MatrixLinearD secondMatrix = (MatrixLinearD)matrix.Clone();
            // Each component equals the determinant with one column replaced by the target vector,
            // divided by the original determinant.
            return new DoublePoint(firstMatrix.SetColumn(MatrixLinearD.Order.First, domainVector).Det / determinant,
                             secondMatrix.SetColumn(MatrixLinearD.Order.Second, domainVector).Det / determinant);
        }
        
        /// <summary>
        /// Inverts the aligned skew and returns it.
        /// </summary>
        /// <param name="alignedSkew"></param>
        /// <returns>The base skew, inverted matrix of the aligned skew.</returns>
        /// <exception cref="InvalidAlignmentOperationException">Error if the aligned skew is singular and cannot be inverted.</exception>
        private static MatrixLinearD ComputeToStageSkew(MatrixLinearD alignedSkew)
        {
            // The to-base skew is the exact inverse, so the round trip returns the original point.
            if (alignedSkew.IsSingular) throw new InvalidAlignmentOperationException(_invalidAlignmentPointsMessage);
            MatrixLinearD toStageSkew = (MatrixLinearD)alignedSkew.Clone();
            toStageSkew.Invert();
            return toStageSkew;
        }
        
        /// <summary>
        /// Calculates the transform shifts for the aligned-base and base-aligned transforms.
        /// </summary>
        /// <param name="algPair">The single alignment point.</param>
        /// <param name="transData">The transformation data object whose transforms should be updated.</param>
        private static void CalculateTransformShifts(AlignmentPair algPair, TransformData transData)
        {
            // Convert computes Skew·(v + Shift). Choosing Shift = Skew⁻¹·aligned − base maps this
            // base point exactly onto its aligned point. The to-base transform inverts the roles.
            transData.ToAlignedTransform.Shift = transData.ToBaseTransform.Skew * algPair.AlignedCoordinates - algPair.BaseCoordinates;
            transData.ToBaseTransform.Shift = transData.ToAlignedTransform.Skew * algPair.BaseCoordinates - algPair.AlignedCoordinates;
        }
        
        /// <summary>
        /// Ensures the alignment point array of defined id exists.
        /// </summary>
        /// <param name="index">The id of the alignment point.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown on invalid index.</exception> 
        private void CheckAlignmentPointIndex(int index)
        {
            // Replace and Remove check the index here, while GetLockPair relies on the list
            // indexer to throw.
            if (index < 0 || index >= _pairList.Count) throw new ArgumentOutOfRangeException("index", index, "The index specified must reference an existing pair of alignment points.");
        }
        
        /// <summary>
        /// Assigns the alignment data to the alignment instance.
        /// </summary>
        /// <param name="algData">Object containing the new alignment data.</param>
        private void AcceptAlignment(AlignmentData algData)
        {
            // The list and the transform are swapped in together, so the pairs always match the
            // transform.
            _pairList = algData.PairList;
            TransData = algData.TransData;
        }
    }
}
