/*
 * Finds edge points in a grid in the manner of Canny edge detection and groups them into clusters.
 * PollutionPointEegedetect2D runs the stages in a fixed order: gradients and directions,
 * non-maximum suppression, threshold choice, then a marking pass. Each stage reads the arrays the
 * one before wrote. The shared array N changes meaning along the way, from a copy of the data, to
 * 200 at local maxima, to 10 times the data maximum at accepted edge points. N_det_save expects
 * that last form. DataSource.Data is read as [column, row] with the first index below Width, while
 * every array made here is [row, column], sized Height by Width.
 */
using System;
using LidarWare.Controls.WPF;


namespace PMTPointSourceIdentification
{
    public class PointSourceIdentification
    {
        public GridDataSource<double> DataSource { get; set; }

        #region Входные данные

        /// <summary>
        /// Multiplier on the mean gradient magnitude that gives the low threshold in
        /// GradientThresholdSelect.
        /// </summary>
        public double DRateLow { get; set; }

        /// <summary>
        /// Edgedetect accepts a point only where the data value exceeds this.
        /// </summary>
        public double Exta_rth { get; set; }

        /// <summary>
        /// N_det_save turns this into the cluster window as (int)Dis_rth / 15 with integer
        /// division, so 100 gives 6.
        /// </summary>
        public double Dis_rth { get; set; }

        

        #endregion



        
       
      
       

        
        public void PollutionPointEegedetect2D(out double[,] N)
        {
          

            // N is allocated here and filled in place by the stages below, while P, Q, M and Theta
            // stay local to this call.
            N = new double[DataSource.Height,DataSource.Width];

            double[,] P;
            double[,] Q;
            double[,] M;  // 用于存储梯度幅度矩阵
            double[,] Theta;



            ComValueDirection(out P, out Q, out M, out Theta);

            NonMaximumSuppression(P, Q, M, Theta, N);

            double nThrHigh, nThrLow;
            // Besides choosing thresholds, this call replaces NaN magnitudes in M with 0, and
            // Edgedetect then sees the changed M.
            GradientThresholdSelect(M, N, out nThrHigh, out nThrLow);

            Edgedetect(M, N, nThrHigh, nThrLow);



        }




        #region Subs

        /// <summary>
        /// 计算导数、梯度幅度及方向
        /// </summary>
        /// <param name="P"></param>
        /// <param name="Q"></param>
        /// <param name="M"></param>
        /// <param name="Theta"></param>
        public void ComValueDirection(out double[,] P, out double[,] Q, out double[,] M, out double[,] Theta)
        {
           

          
            // All four arrays start at zero, so cells the derivative loop skips (rows before 15
            // and the last two rows and columns) keep a zero gradient.
            P = new double[DataSource.Height, DataSource.Width];
            Q = new double[DataSource.Height, DataSource.Width];
            M = new double[DataSource.Height, DataSource.Width];
            Theta = new double[DataSource.Height, DataSource.Width];

            //计算导数
            for (int x = 15; x < DataSource.Height - 2; x++)
            {
                for (int y = 0; y < DataSource.Width - 2; y++)
                {
                    // P is the step from data index x to x+1 averaged over y and y+1; Q is the
                    // drop from y to y+1 averaged over x and x+1. Example: values 1 at x and 3 at
                    // x+1 in both y rows give P = 2, Q = 0.
                    P[x, y] = ((DataSource.Data[y, x + 1] - DataSource.Data[y, x])
                                + (DataSource.Data[y + 1, x + 1] - DataSource.Data[y + 1, x]))
                                / 2;

                    Q[x, y] = (DataSource.Data[y, x] - DataSource.Data[y + 1, x]
                                        + (DataSource.Data[y, x + 1] - DataSource.Data[y + 1, x + 1]))
                                        / 2;
                }
            }

            // 去掉接近下边缘的中心和周围像素拉的导数
            for (int x = 2; x < DataSource.Width - 1; x++)
            {
                for (int y = 15; y < DataSource.Height; y++)
                {
                    // A value above 15 at row 15 or later zeroes P and Q in columns x-2 through
                    // x+1 for every row from 15 on, so those strips get zero magnitude and yield
                    // no edge.
                    if (DataSource.Data[x, y] > 15)
                    {
                        for (int j = 15; j < DataSource.Height; j++)
                        {
                            P[j, x - 2] = 0;
                            P[j, x - 1] = 0;
                            P[j, x + 1] = 0;
                            P[j, x] = 0;
                            Q[j, x] = 0;
                            Q[j, x + 1] = 0;
                            Q[j, x - 1] = 0;
                            Q[j, x - 2] = 0;
                        } 
                    }
                }
            }
          
            for (int x = 0; x < DataSource.Height; x++)
            {
                for (int y = 0; y < DataSource.Width; y++)
                {
                    M[x, y] = Math.Sqrt(Math.Pow(P[x, y], 2) + Math.Pow(Q[x, y], 2));
                    // Theta is the direction of (P, Q) in degrees, moved into [0, 360); P = 1, Q =
                    // -1 gives -45, stored as 315.
                    Theta[x, y] = (Math.Atan2(Q[x, y], P[x, y]) / Math.PI) * 180;
                    if (Theta[x, y] < 0) Theta[x, y] = 360 + Theta[x, y];
                }
            }
        }

        /// <summary>
        ///非极大值抑制
        /// </summary>
        /// <param name="P"></param>
        /// <param name="Q"></param>
        /// <param name="M"></param>
        /// <param name="Theta"></param>
        /// <param name="N"></param>
        public void NonMaximumSuppression(double[,] P, double[,] Q, double[,] M, double[,] Theta, double[,] N)
        {
            // Every angle in [0, 360) falls in one sector below, so g1 and g2 are set before use;
            // a NaN Theta matches none, but its NaN magnitude fails both comparisons and the cell
            // still becomes 0.
            double g1 = 0;
            double g2 = 0;

            for (int i = 0; i < DataSource.Height; i++)
            {
                for (int j = 0; j < DataSource.Width; j++)
                {
                    // The copy is transposed; only the outer ring of N keeps these data values,
                    // since the loop below rewrites every inner cell.
                    N[i,j] = DataSource.Data[j,i];
                }
            }

            for (int x = 1; x < DataSource.Height - 1; x++)
            {
                for (int y = 1; y < DataSource.Width - 1; y++)
                {
                    // 排除幅度为零的点 
                    if (M[x, y] == 0)
                    {
                        N[x, y] = 0;
                    }
                    else
                    {
                        double p1, p2, p3, p4, weight;
                        // The four sectors each pair an angle range with its opposite. In each one
                        // the smaller of |P| and |Q| is divided by the larger, so weight lies in
                        // [0, 1]. g1 and g2 are then magnitudes interpolated between two
                        // neighbours on either side along the gradient.
                        if ((Theta[x, y] >= 90 && Theta[x, y] < 135) ||
                                          (Theta[x, y] >= 270 && Theta[x, y] < 315))
                        {
                            p1 = M[x - 1, y - 1]; p2 = M[x, y - 1];
                            p3 = M[x, y + 1]; p4 = M[x + 1, y + 1];
                            // Example: P = -0.5, Q = 2 gives Theta about 104, weight 0.25, and g1
                            // = 0.25 * M[x-1, y-1] + 0.75 * M[x, y-1].
                            weight = Math.Abs(P[x, y]) / Math.Abs(Q[x, y]);
                            g1 = p1 * weight + (1 - weight) * p2;
                            g2 = p4 * weight + (1 - weight) * p3;
                        }
                        else if ((Theta[x, y] >= 135 && Theta[x, y] < 180) || (Theta[x, y] >= 315 && Theta[x, y] < 360))
                        {
                            p1 = M[x - 1, y - 1]; p2 = M[x - 1, y];
                            p3 = M[x + 1, y]; p4 = M[x + 1, y + 1];
                            weight = Math.Abs(Q[x, y]) / Math.Abs(P[x, y]);
                            g1 = p1 * weight + (1 - weight) * p2;
                            g2 = p4 * weight + (1 - weight) * p3;
                        }
                        else if ((Theta[x, y] >= 45 && Theta[x, y] < 90) || (Theta[x, y] >= 225 && Theta[x, y] < 270))
                        {
                            p1 = M[x + 1, y - 1]; p2 = M[x, y - 1];
                            p3 = M[x, y + 1]; p4 = M[x - 1, y + 1];
                            weight = Math.Abs(P[x, y]) / Math.Abs(Q[x, y]);
                            g1 = p1 * weight + (1 - weight) * p2;
                            g2 = p4 * weight + (1 - weight) * p3;
                        }
                        else if ((Theta[x, y] >= 0 && Theta[x, y] < 45) || (Theta[x, y] >= 180 && Theta[x, y] < 225))
                        {
                            p1 = M[x + 1, y - 1]; p2 = M[x + 1, y];
                            p3 = M[x - 1, y]; p4 = M[x - 1, y + 1];
                            weight = Math.Abs(Q[x, y]) / Math.Abs(P[x, y]);
                            g1 = p1 * weight + (1 - weight) * p2;
                            g2 = p4 * weight + (1 - weight) * p3;
                        }

                        // A local maximum is marked 200.
                        N[x, y] =   M[x,y]>= g1 && M[x,y] >= g2 ? 200 : 0;
                    }
                }
            }

        }

        /// <summary>
        /// 梯度阈值选取
        /// </summary>
        /// <param name="M"></param>
        /// <param name="nThrLow"></param>
        public void GradientThresholdSelect(double[,] M, double[,] N, out  double  nThrHigh, out double nThrLow)
        {
            // This histogram has 1024 bins indexed by the ceiling of M. A magnitude above 1023
            // is counted in the top bin.
            int[] h = new int[1024];//用于存储各灰度值的样本数
            int total = 0, bin = 0, maxBin = 0;


              double thr_rate = 1;
          
          

            for (int x = 0; x < DataSource.Height; x++)
            {
                for (int y = 0; y < DataSource.Width; y++)
                {
                    if (N[x, y] == 200)
                    {
                        bin = Math.Min((int)Math.Ceiling(M[x, y]), 1023);
                        h[bin] = h[bin] + 1;
                    }
                }
            }

            for (int i = 0; i < 1024; i++)
            {
                if (h[i] != 0)
                {
                    maxBin = i;
                }
                total = h[i] + total;
            }

            double Myu = 0;
            double Sum_image = 0;
            double nanCount = 0;


            for (int x = 0; x < DataSource.Height; x++)
            {
                for (int y = 0; y < DataSource.Width; y++)
                {
                    if (Double.IsNaN(M[x, y]))
                    {
                        // NaN magnitudes are set to 0 in M itself and left out of the cell count
                        // used for the mean.
                        M[x, y] = 0;
                        nanCount++;
                    }
                    Sum_image = M[x, y] + Sum_image;
                }
            }



            double Maximag = 0;

            for (int x = 0; x < DataSource.Height; x++)
            {
                for (int y = 0; y < DataSource.Width; y++)
                {
                    if (M[x, y] > Maximag)
                    {
                        Maximag = M[x, y];
                    }
                }
            }

            Myu = Sum_image / (DataSource.Height * DataSource.Width - nanCount); //计算除NaN外的平均值
            // thr_rate is 1, so the high threshold is the largest magnitude itself. Example:
            // maximum 4, mean 0.5 and DRateLow 3 give 4 and 1.5; with DRateLow 10 the low value 5
            // exceeds 4 and becomes 2.
            nThrHigh = Maximag * thr_rate;
            nThrLow = Myu * DRateLow;

            if (nThrLow > nThrHigh) nThrLow = 0.5 * nThrHigh;
        }

        /// <summary>
        /// 进行边缘判断--寻找边缘
        /// </summary>
        /// <param name="M"></param>
        /// <param name="N"></param>
        /// <param name="nThrHigh"></param>
        /// <param name="nThrLow"></param>
        public void Edgedetect(double[,] M, double[,] N, double nThrHigh, double nThrLow)
        {
            //找主瓣最大值
            double maxData = 0;

            // maxData starts at 0, so with no positive data the edge mark 10 * maxData is 0 and
            // every cell of N ends as 0.
            for (int x = 0; x < DataSource.Height; x++)
            {
                for (int y = 0; y < DataSource.Width; y++)
                {
                    if (DataSource.Data[y, x] > maxData)
                    {
                        maxData = DataSource.Data[y, x];
                    }
                }
            }

            for (int x = 0; x < DataSource.Height; x++)
            {
                for (int y = 0; y < DataSource.Width; y++)
                {
                    //极大值&&大于nThrLow&&小于nThrHigh
                    if (N[x, y] == 200 && M[x, y] <= nThrHigh && M[x, y] >= nThrLow
                                && DataSource.Data[y, x] > Exta_rth)
                    {

                        N[x, y] = 10 * maxData;//边缘
                    }

                }
            }

            // This pass clears everything else, including 200 marks that failed the test and the
            // copied data on the outer ring, leaving only 0 and the edge mark in N.
            for (int x = 0; x < DataSource.Height; x++)
            {
                for (int y = 0; y < DataSource.Width; y++)
                {
                    if (N[x, y] != 10 * maxData)
                    {
                        N[x, y] = 0;
                    }

                }
            }
        }


        /// <summary>
        ///存储噪点坐标
        /// </summary>
        /// <param name="N"></param>
        /// <param name="Nds2"></param>
        /// <param name="Aver_setua"></param>
        /// <param name="iss"></param>
        public void N_det_save(double[,] N, out double[,] Nds2, out double[,] Aver_setua, ref double[,] NN, ref int iss)
        {




            // The maximum is found again so the edge mark 10 * maxData can be recognised; N must
            // come from Edgedetect on the same DataSource.
            double maxData = 0;

            for (int x = 0; x < DataSource.Height; x++)
            {
                for (int y = 0; y < DataSource.Width; y++)
                {
                    if (DataSource.Data[y, x] > maxData)
                    {
                        maxData = DataSource.Data[y, x];
                    }
                }
            }

            // Up to 10000 marked cells are gathered in row-then-column scan order; arr_Nds holds
            // (row, column) and is consumed below, while Nds2 returns them as (column, row).
            double[,] arr_Nds = new double[10000, 2];
            Nds2 = new double[10000, 2];


            int m = 0;
            for (int x = 0; x < DataSource.Height; x++)
            {
                for (int y = 0; y < DataSource.Width; y++)
                {
                    if (N[x, y] == 10 * maxData)
                    {
                        arr_Nds[m, 0] = x;
                        arr_Nds[m, 1] = y;

                        Nds2[m, 0] = y;
                        Nds2[m, 1] = x;

                        m++;
                    }
                    // m reaches 10000 once the last slot is filled, which stops both loops.
                    if (m > 9999) break;
                }
                if (m > 9999) break;
            }

            // With no marked cells both outputs are 1 by 1 zero arrays and iss keeps the value
            // passed in.
            if (m == 0)
            {
                Aver_setua = new double[1, 1];
                Aver_setua[0, 0] = 0;

                NN = new double[1, 1];
                NN[0, 0] = 0;
            }
            else
            {

                N_Scol n;

                // Because N_save is a struct, n.NN[iss].Ns assigns into the array element itself;
                // at most 1000 clusters fit.
                n.NN = new N_save[1000];


                // m_ob counts points not yet assigned; the loop builds one cluster per pass until
                // it reaches 0.
                int m_ob = m;
                iss = -1;
                do
                {
                    iss = iss + 1;

                    // A 1001st cluster abandons the work and returns 1 by 1 zero arrays, while
                    // Nds2 and iss keep what they already hold.
                    if (iss > 999)
                    {
                        Aver_setua = new double[1, 1];
                        Aver_setua[0, 0] = 0;

                        NN = new double[1, 1];
                        NN[0, 0] = 0;
                        return;
                    }

                    n.NN[iss].Ns = new double[10000, 2];

                    for (int i = 0; i < m; i++)
                    {
                        // A zero column marks a point as taken, so the seed is the first point
                        // still free, and it is then zeroed.
                        if (arr_Nds[i, 1] != 0)                  //find
                        {
                            n.NN[iss].Ns[0, 0] = arr_Nds[i, 0];   //NN_N[1,0]
                            n.NN[iss].Ns[0, 1] = arr_Nds[i, 1];   //NN_N[1,1]
                            arr_Nds[i, 0] = 0;
                            arr_Nds[i, 1] = 0;

                            m_ob--;
                            break;
                        }
                    }

                    // Points join when both row and column differ from the seed's by less than
                    // Spl, measured from the seed alone and not chained through members. Example:
                    // Dis_rth 100 gives Spl 6, so a seed at (40, 50) takes (45, 45) but not (46,
                    // 50).
                    int Spl = (int)Dis_rth / 15;
                    int u_ob = 1;

                    // Only indices 1 to m - 1 are tested here; index 0 can enter a cluster only as
                    // a seed.
                    for (int i = 0; i < m - 1; i++)
                    {
                        if (arr_Nds[i + 1, 1] != 0 && (Math.Abs(arr_Nds[i + 1, 0] - n.NN[iss].Ns[0, 0]) < Spl)
                           && (Math.Abs(arr_Nds[i + 1, 1] - n.NN[iss].Ns[0, 1])) < Spl)
                        {
                            n.NN[iss].Ns[u_ob, 0] = arr_Nds[i + 1, 0];   //NN_N[u_ob+1,0]
                            n.NN[iss].Ns[u_ob, 1] = arr_Nds[i + 1, 1];   //NN_N[u_ob+1,1]
                            u_ob = u_ob + 1;

                            arr_Nds[i + 1, 0] = 0;
                            arr_Nds[i + 1, 1] = 0;

                            m_ob--;
                        }
                    }

                } while (m_ob != 0);

                NN = new double[10000, 2000];
                // Each cluster takes two columns: the first holds the y value and the second holds
                // the x value.
                for (int i = 0; i <= iss; i++)
                {
                    int u = 0;
                    // The first point is always copied; copying stops at the first Ns row whose
                    // row value is 0, the zero left in unused slots.
                    do
                    {
                        NN[u, 2 * i] = n.NN[i].Ns[u, 1];
                        NN[u, 2 * i + 1] = n.NN[i].Ns[u, 0];
                        u++;

                    } while (n.NN[i].Ns[u, 0] != 0);
                }




                // Aver_setua[v, 0] is the mean column and Aver_setua[v, 1] the mean row of cluster
                // v, summed until a zero column ends its list. Example: points (row 10, column 20)
                // and (12, 22) give 21 and 11.
                Aver_setua = new double[iss + 1, 2];

                for (int v = 0; v <= iss; v++)
                {
                    int u_ob = 0;

                    // n.NN[0].Ns.Length / 2 is 10000, the number of point slots in every cluster.
                    while (u_ob < n.NN[0].Ns.Length / 2)
                    {

                        if (n.NN[v].Ns[u_ob, 1] == 0)
                        {

                            Aver_setua[v, 0] = Aver_setua[v, 0] / u_ob;
                            Aver_setua[v, 1] = Aver_setua[v, 1] / u_ob;

                            break;
                        }
                        else
                        {

                            Aver_setua[v, 1] = Aver_setua[v, 1] + n.NN[v].Ns[u_ob, 0];
                            Aver_setua[v, 0] = Aver_setua[v, 0] + n.NN[v].Ns[u_ob, 1];

                            u_ob++;
                        }

                    }

                }
            }
        }





        /// <summary>
        /// Follows one path from (st, jt). At each step the first of the eight neighbours, in the
        /// order listed below, that is still 200 with magnitude above nThrLow is set to 15 and
        /// becomes the current point. The walk ends when none qualifies, and relabelling keeps it
        /// from revisiting a cell. Neighbours are indexed without bounds checks, so reaching the
        /// array edge throws IndexOutOfRangeException.
        /// </summary>
        public void TraceEdge(int st, int jt, int nThrLow, double[,] N, double[,] M)
        {
            //该子函数用来跟踪边缘

            int[] dx = { 1, 1, 0, -1, -1, -1, 0, 1 };
            int[] dy = { 0, 1, 1, 1, 0, -1, -1, -1 };



            bool Flag;
            do // 直到没有边缘
            {
                Flag = false;
                for (int k = 0; k < 8; k++) //0:右侧
                                            //1:右下角
                                            //2:下侧
                                            //3:左下角
                                            //4:左侧
                                            //5:左上角
                                            //6:上侧 
                                            //7:右上角
                {
                    int x = st + dx[k];
                    int y = jt + dy[k];

                    if (N[x, y] == 200 && M[x, y] > nThrLow) //8个目标&&非边缘&&大于TL
                    {
                        Flag = true;
                        N[x, y] = 15;

                        jt = y;
                        st = x;
                        break;
                    }
                }
            }
            while (Flag);
        }

      

        #endregion




    }

    /// <summary>
    /// Holds the clusters built by N_det_save, one N_save per cluster.
    /// </summary>
    struct N_Scol
    {
        public N_save[] NN;
    }

    /// <summary>
    /// One cluster's points as (row, column) pairs; unused rows stay zero and mark the end of the
    /// list.
    /// </summary>
    struct N_save
    {
        public double[,] Ns;
    }
}
